/*
 * Commands for the client-group tree: import groups from a file, export them to a file, and add
 * clients to one group. Import and export take a path from ChooseFilePresenter and do nothing when
 * it returns null. They show failures in a message box instead of rethrowing. Each command reports
 * itself as always enabled.
 */
using System;
using System.Windows.Forms;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Zalsazo.ClientLogic.ClientGroups;
using Branelix.Zalsazo.LogicalRepresentation;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public static class ClientGroupCommands
    {
        internal class ImportCommand : ICommand
        {
            public void Execute()
            {
                ChooseFilePresenter chooseFilePresenter = new ChooseFilePresenter();

                string fileName = chooseFilePresenter.ShowDialog();
                if (fileName != null)
                {
                    try
                    {
                        // The file is parsed before anything is deleted, so an unreadable file
                        // leaves the current clients in place.
                        var groups = ClientGroupsUtils.Import(fileName);
                        // All clients are removed before the imported groups are added. A failure
                        // while adding therefore leaves only the groups added so far.
                        Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.DeleteAllClients();
                        foreach (ClientGroup group in groups)
                            ClientGroupsLoaderAuxiliary.AddNewClientGroup(group);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("Cannot import groups. {0}", e.Message));
                    }
                    
                }
            }

            public bool IsEnabled
            {
                get { return true; }
            }
        }

        internal class ExportCommand : ICommand
        {
            public void Execute()
            {
                ChooseFilePresenter chooseFilePresenter = new ChooseFilePresenter();

                string fileName = chooseFilePresenter.ShowDialog();
                if (fileName != null)
                {
                    try
                    {
                        // Export can fail in two ways: a false result, or an exception caught
                        // below. Each way gets its own message.
                        bool success = ClientGroupsUtils.Export(fileName, Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.GetClientGroups());
                        if (!success)
                            MessageBox.Show("Невозможно экспортировать данные по клиентским группам.");
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("Cannot export groups. {0}", e.Message));
                    }
                }
            }

            public bool IsEnabled
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Opens the client search dialog bound to one group id. Clients chosen there are added to
        /// that group.
        /// </summary>
        internal class AddClientCommand : ICommand
        {
            private readonly string _groupId;

            public AddClientCommand(string groupId)
            {
                _groupId = groupId;
            }

            #region ICommand Members

            public void Execute()
            {
                SearchClientsPresenter searchClientsPresenter = new SearchClientsPresenter(_groupId);
                searchClientsPresenter.ShowDialog();
            }

            public bool IsEnabled
            {
                get { return true; }
            }

            #endregion
        }
    }
}
