/*
 * Holds parameterless import and export methods for client groups; both bodies are empty, so
 * calling them has no effect.
 */
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.DataFactory
{
	public class ImportExportClientGroups
	{

		public void ImportClientGroups()
		{

		}
		public void ExportClientGroups()
		{

		}
	}
}
