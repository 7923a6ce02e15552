using System;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus {
	public class ChangeLogService {

		public static ChangeLogService Default = new ChangeLogService( );

		public ChangeLogItem lastVersion { get; private set; } = new ChangeLogItem();

		public ChangeLogService() {
			// Fixed current version 3.0, with the changelog RTF resolved against the assembly
			// root.
			lastVersion.Version = new Version( 3, 0 );
			lastVersion.FileName = FileHelper.Get_FilePath_AssemblyRoot("files/changelog.rtf");
		}

		public class ChangeLogItem {
			public Version Version;
			public string FileName { get; set; }
		}

		/// <summary>
		/// Inside ChangeLogService this nested class hides System.Version, so "Version" here means
		/// this type.
		/// </summary>
		public class Version {
			public int Major { get; private set; }
			public int Minor { get; private set; }

			public Version() {
			}

			public Version( int major, int minor ) {
				Major = major;
				Minor = minor;
			}
		}

	}
}
