/*
 * Gives short static access to the global state tree and collects the tags of the group nodes held
 * in its client groups folder.
 */
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using System.Collections.Generic;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    public static class StateAuxiliary
    {
        public static SystemState TreeState
        {
            get
            {
                return GlobalSettings.StateTree;
            }
        }

        /// <summary>
        /// Only ClientGroup is supported and it maps to the client groups folder; every other type
        /// throws NotSupportedException.
        /// </summary>
        public static IEnumerable<string> GetAllIds(NodeType nodeType)
        {
            System.Guid groupGuid;
            switch (nodeType)
            {
                case NodeType.ClientGroup:
                    groupGuid = GlobalSettings.ClientGroupsGuid;
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            var outList = new List<string>();
            // The folder must already exist in the tree, as ClientGroupsLoaderAuxiliary creates
            // it; a missing folder leaves this null and the loop below throws.
            var clientGroupNode =
              GlobalSettings.StateTree.FindByGuid(groupGuid);
            // Only direct children are read, in tree order, one tag per group node.
            foreach  (SystemStateNode node in clientGroupNode.Nodes)
                outList.Add(node.Params.Tag);

            return outList;
        }
    }
}
