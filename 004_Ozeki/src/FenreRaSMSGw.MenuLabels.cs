using System;
using System.Collections.Generic;

namespace Ozeki
{
	public partial class FenreRaSMSGw
	{
		// The menu label of each listed connection, by connection ID.
		readonly Dictionary<String, String> _menuLabels = new Dictionary<String, String>();

		/// <summary>
		/// The menu label of the connection, remembered under its ID.
		/// </summary>
		String rememberMenuLabel(OzC c)
		{
			String label = GetCUrl(c);
			lock (_menuLabels)
			{
				_menuLabels[c.ID] = label;
			}
			return label;
		}

		/// <summary>
		/// True when the connection has an entry in a menu.
		/// </summary>
		bool isListed(OzC c)
		{
			lock (_menuLabels)
			{
				return _menuLabels.ContainsKey(c.ID);
			}
		}

		/// <summary>
		/// The label the connection was listed under (its current label when it was not listed),
		/// forgotten from now on.
		/// </summary>
		String forgetMenuLabel(OzC c)
		{
			lock (_menuLabels)
			{
				if (_menuLabels.Remove(c.ID, out String label))
				{
					return label;
				}
			}
			return GetCUrl(c);
		}

		#region export messages in csv/xml format
		/// <summary>
		/// Builds the grid of a message folder with the host's export/import attached, so the
		/// messages can be saved and loaded as CSV or XML files.
		/// </summary>
		OzGPC_GWF<OzMessage> createMessageQueueGrid(OzMessageQueue queue)
		{
			OzGPC_GWF<OzMessage> g = queue.Admin() as OzGPC_GWF<OzMessage>;

			OzGPC_GridExportImport<OzMessage> exp = new OzGPC_GridExportImport<OzMessage>(g.Grid, OzExportImportMode.EXPORT_IMPORT, ".ozmsg", default(OzExportImportTypes));

			g.Grid.Model.ExportImport = exp;

			return g;
		}
		#endregion export messages in csv/xml format
	}
}
