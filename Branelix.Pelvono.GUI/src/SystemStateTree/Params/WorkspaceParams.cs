/*
 * Serializable workspace layout: a list of ViewerInfo entries plus the docking state string.
 * RemoveControl either drops the viewers bound to a node or rebinds them to the tree's empty view,
 * and CopyTo appends this workspace's viewers to another.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	public class WorkspaceParams : BaseParams
	{
		[XmlArrayItem(typeof(ViewerInfo), ElementName = "ViewerInfo")]
		public ArrayList Viewers = new ArrayList();

		[XmlElement("XMLDockingState")]
		public string XmlDockingState = "";

		public void RemoveControl(Guid nodeGuid, bool insertEmptyControlInstead)
		{
			// After a removal the index steps back so the entry that moved into this slot is
			// checked too; every matching entry is handled, not only the first.
			for (int viewerIdx = 0; viewerIdx < Viewers.Count; viewerIdx++)
			{
				ViewerInfo viewerInfo = (ViewerInfo)Viewers[viewerIdx];
				if (viewerInfo.NodeGuid == nodeGuid)
				{
					if (insertEmptyControlInstead)
					{
						// Rebinding needs the empty-view node in the global tree; without it an
						// error is shown and CError thrown. The viewer then gets new ScalarParams
						// filled from that node's params.
						SystemStateNode empty = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.EmptyViewGuid);
						if (empty == null)
						{
							SystemMessage.ShowError("Возникла ошибка при работе с конфигурацией программы!");
							throw new CError("Логическая ошибка: отсутствует обязательное поле в дереве (EmptyGuid)");
						}
						viewerInfo.NodeGuid = GlobalSettings.EmptyViewGuid;
						viewerInfo.Params = new ScalarParams();
						empty.Params.CopyTo(viewerInfo.Params);
					}
					else
					{
						Viewers.RemoveAt(viewerIdx);
						viewerIdx--;
					}
				}
			}
		}

		public void Clear()
		{
			Viewers.RemoveRange(0, Viewers.Count);
			XmlDockingState = "";
		}

		public override void CopyTo(BaseParams copy)
		{
			WorkspaceParams wpCopy = copy as WorkspaceParams;
			base.CopyTo(wpCopy);
			if (wpCopy != null)
			{
				wpCopy.XmlDockingState = XmlDockingState;
				ViewerInfo[] vis = new ViewerInfo[Viewers.Count];
				Viewers.CopyTo(vis);
				// Entries are appended after whatever the target already holds, and the ViewerInfo
				// objects are shared between both lists.
				for (int i = 0; i < vis.Length; i++)
					wpCopy.Viewers.Add(vis[i]);
			}
		}
	}
}
