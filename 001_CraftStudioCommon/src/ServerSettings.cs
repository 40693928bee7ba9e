/*
 * Reads and writes the server's settings file: a format version followed by the administrators,
 * port, authentication switch and streaming limit. Older file versions are read field by field,
 * and a missing file leaves the defaults.
 */
using System.IO;

namespace CraftStudioCommon {
    public class ServerSettings {
        public const ushort CurrentFormatVersion = 4;

        public string ServerAdministrators = string.Empty;
        public ushort Port = CraftStudioCommon.Network.Port;
        public bool DisableClientAuthentication;
        public ushort StreamingMaxUnackedMessages = 4;

        /// <summary>
        /// Writes every field in the current format version 4, in the order ReadFromFile expects.
        /// </summary>
        public void WriteToFile(string _strPath) {
            using (FileStream theStream = File.OpenWrite(_strPath)) {
                using (BinaryWriter theWriter = new BinaryWriter(theStream)) {
                    theWriter.Write(CurrentFormatVersion);
                    theWriter.Write(ServerAdministrators);
                    theWriter.Write(Port);
                    theWriter.Write(DisableClientAuthentication);
                    theWriter.Write(StreamingMaxUnackedMessages);
                }
            }
        }

        public void ReadFromFile(string _strPath) {
            try {
                using (FileStream theStream = File.OpenRead(_strPath)) {
                    using (BinaryReader theReader = new BinaryReader(theStream)) {
                        var version = theReader.ReadUInt16();
                        // A newer version stops reading and keeps the current values. Fields
                        // already set before this call are not reset.
                        if (version > CurrentFormatVersion) {
                            return;
                        }
                        // Version 1 files hold only the authentication flag; administrators appear
                        // from version 2, Port from version 3 and the streaming limit from version
                        // 4.
                        if (version >= 2) {
                            ServerAdministrators = theReader.ReadString();
                        }
                        if (version >= 3) {
                            Port = theReader.ReadUInt16();
                        }
                        // Read for every version, after whichever earlier fields the version
                        // includes.
                        DisableClientAuthentication = theReader.ReadBoolean();
                        if (version >= 4) {
                            StreamingMaxUnackedMessages = theReader.ReadUInt16();
                        }
                    }
                }
            } catch (FileNotFoundException) {
            }
        }
    }
}
