using System;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools.Security;

namespace Branelix.Pelvono.GUI.Tools
{
    /// <summary>
    /// Process-wide settings and shared objects. EntryPoint sets the paths, the connector, the
    /// rights, the state tree and the main view; LoginForm sets the login, the market and the
    /// values read from the program's config and from the connection settings file.
    /// </summary>
    public static class GlobalSettings
    {
        public static string AppName;
        public static ProductType Product;
        public static string ProductName;
        public static string ProductDescription;
        public static string ProductVersion;

        /// <summary>
        /// StartupPath has no trailing separator; DataDir ends with one, because file names are
        /// appended to it directly.
        /// </summary>
        public static string StartupPath;
        public static string DataDir;
        public const string ConnectionSettingsFileName = "ZalsazoSettings.xml";
        /// <summary>
        /// The plain XML tree loaded when neither the database nor the local file gives one.
        /// </summary>
        public static string DefaultConfigFile;

        /// <summary>
        /// The zipped tree of the current market, written on every close.
        /// </summary>
        public static string DataFileFull
        {
            get { return DataDir + (Market == null ? "" : Market.DirName) + ".state"; }
        }

        public static string UserLogin;
        public static string UserPasswd;
        public static int UserId;
        public static Market Market;
        public static LoginSettings.LoadMethodEnum LoadMethod;

        /// <summary>
        /// "ORACLE" or "XML2SQL", from the program's config.
        /// </summary>
        public static string DbConnector;
        public static string OraSid;

        /// <summary>
        /// The Oracle connection string, built from the current login; it is read during sign-in,
        /// before anything else could set it.
        /// </summary>
        public static string ConString
        {
            get { return "Data Source=" + OraSid + ";User Id=" + UserLogin + ";Password=" + UserPasswd + ";"; }
        }

        public static string ServerHost;
        public static int ConnectionTimeout;
        public static string AdminSchema;

        /// <summary>
        /// Values from the program's config; -1 where the key is missing.
        /// </summary>
        public static int SpreadRecNum;
        public static int DefaultGraphRefreshTime;
        public static int DefaultTableRefreshTime;
        public static int DefaultTableMaxRecords;
        public static long DefaultGraphMaxPoints;

        public static string PreLoginUrl;
        public static string LoginSendUrl;
        public static string RequestSendUrl;
        public static string ReportSendUrl;
        public static string ReportStopFormatUrl;
        public static string ReportSecStopUrl;
        public static string NonStandardDealUrl;
        public static string NonStandardQueryUrl;
        public static string NonStandardReportUrl;

        /// <summary>
        /// The form id sent with every XML2SQL request (Oracle ignores it).
        /// </summary>
        public const string UniversalFormId = "aaa_new";

        public static IDbConnector Sdbc;
        public static SecurityCheck Security;
        public static SystemState StateTree;

        /// <summary>
        /// Saved as part of the tree state, so it is always the loaded tree's object.
        /// </summary>
        public static CurrentSettings CurrentSettings
        {
            get { return StateTree.CurrentSettings; }
        }

        public static UserInterfaceMainView MUserInterface;

        /// <summary>
        /// A control of the UI thread whose handle exists; tree nodes are added and removed through
        /// its Invoke.
        /// </summary>
        public static Control PanelTree;

        /// <summary>
        /// Ids of the fixed tree nodes; the default tree file uses the same values.
        /// </summary>
        public static readonly Guid WorkspacesGuid = new Guid("eca9b1be-0ae2-4029-86cf-ee55e22f0529");
        public static readonly Guid VirtualWorkspaceGuid = new Guid("325e6957-0b48-4605-8ad2-448ad62542cc");
        public static readonly Guid EmptyViewGuid = new Guid("303e64af-0254-4921-92c3-55a6d1257ccd");
        public static readonly Guid TasksGuid = new Guid("67d60a33-8405-489f-b893-4dc5a3d1bac0");
        public static readonly Guid TaskMetrics1Guid = new Guid("8c87e417-4de4-4d03-8870-48bb96964c40");
        public static readonly Guid TaskMetrics2Guid = new Guid("12f4ca9f-67a6-4f9d-9d43-8cf64bb8294f");
        public static readonly Guid TablesGuid = new Guid("c8e3bc72-5c1c-4812-ac4b-39c3dd115704");
        public static readonly Guid OrdersTablesGuid = new Guid("b70672b0-1de7-4b4b-9adb-414b19b97ac4");
        public static readonly Guid TradesTablesGuid = new Guid("d47d3195-81cf-4950-b343-0501640b24d0");
        public static readonly Guid SignalsTablesGuid = new Guid("c497cd24-4c1d-4ae1-9297-ee51416069ec");
        public static readonly Guid RestsTablesGuid = new Guid("21d947a4-1fea-4b7a-8667-9a6110f53e2d");
        public static readonly Guid RestsIntermediateDayTablesGuid = new Guid("3d683cf7-7e30-4c9a-88b7-80ce5c8d2e93");
        public static readonly Guid RestsIntermediateHourTablesGuid = new Guid("24d4c6a9-a8cf-4c44-be97-c5d3823525be");
        public static readonly Guid RestsDayTablesGuid = new Guid("af1d12de-abad-4331-94de-1425eb01f766");
        public static readonly Guid RestsHourTablesGuid = new Guid("ba3a6481-d06c-451c-a0d5-15551d0f0ebe");
        public static readonly Guid RestsMinuteTablesGuid = new Guid("f183bbcd-14ad-4979-8824-bf2d95162739");
        public static readonly Guid MetricsGuid = new Guid("b34b4e4a-bbf4-48ce-b5af-e15ad6910bff");
        public static readonly Guid CritereaGuid = new Guid("28451057-4d8b-41a1-b7ae-2ed6888d7e0b");
        public static readonly Guid CritereaGroupsGuid = new Guid("b030a147-6fbc-4f57-9a7f-8952aa6c5ebf");
        public static readonly Guid InsrumentsGuid = new Guid("a12f58cb-d46f-4ecf-99d4-4dee98638bfe");
        public static readonly Guid InsrumentsGroupsGuid = new Guid("4de7d929-7817-4a4c-80d0-5bafe5656733");
        public static readonly Guid InsrumentsSpreadGuid = new Guid("916bba1d-3467-47cf-8ef4-c035cf454069");
        public static readonly Guid InsrumentsTradesGuid = new Guid("59805a5c-8bab-4157-a7a3-ccf38fd5d63b");
        public static readonly Guid ParticipantsGuid = new Guid("2dfa85c1-89ee-4448-89fd-fcc9c1aad074");
        public static readonly Guid ParticipantsFirmGuid = new Guid("83ef090c-48eb-486f-a4fc-1cf2a06cb6ed");
        public static readonly Guid ParticipantsTrdAcctGuid = new Guid("94471c87-6522-412b-8eb0-b291f484a4f0");
        public static readonly Guid ParticipantsGroupsGuid = new Guid("69dd6601-6551-41e7-a193-86375c2ce87a");
        public static readonly Guid ParticipantsFirmGroupsGuid = new Guid("ec73fedf-5b04-4fcc-a1dd-87f1c80fbb01");
        public static readonly Guid ParticipantsTrdAcctGroupsGuid = new Guid("0799394a-ccf6-4ef5-9ca6-c144ef876168");
        public static readonly Guid BoardGuid = new Guid("837934d7-404f-482f-a0c3-77f1474b5f14");
        public static readonly Guid ClientGroupsGuid = new Guid("b6b24095-b9c6-4d2c-b824-9e6b2415d551");
        public static readonly Guid ClientGroupsTaskGuid = new Guid("ecfafb84-3920-4a1f-a559-d76141bbb4ef");
    }
}
