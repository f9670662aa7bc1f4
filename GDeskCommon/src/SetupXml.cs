using System;
using System.IO;
using System.Xml.Serialization;

namespace G.DeskCommon
{
    /// <summary>
    /// Local setup flags; a value not yet set reads "0".
    /// </summary>
    [XmlRoot("setup")]
    public class SetupModel
    {
        public string IsPosSetup { get; set; } = "0";
        public string IsOfficeStup { get; set; } = "0";
        public string IsClerkSetup { get; set; } = "0";
        public string IsFullScreen { get; set; } = "0";
        public string posKeyboard { get; set; } = "0";
        public string clerkKeyboard { get; set; } = "0";
    }

    /// <summary>
    /// Reads and writes setup.xml in the program folder.
    /// </summary>
    public class SetupXml
    {
        /// <summary>
        /// Built once and shared, since constructing an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(SetupModel));
        private readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.xml");

        public SetupModel Read()
        {
            if (!File.Exists(_path))
            {
                // A missing file gives all flags "0"; nothing is written until Write is called.
                return new SetupModel();
            }
            using (FileStream file = File.OpenRead(_path))
            {
                return (SetupModel)_serializer.Deserialize(file);
            }
        }

        public void Write(SetupModel model)
        {
            // File.Create truncates an existing file, so each write replaces the whole document.
            using (FileStream file = File.Create(_path))
            {
                _serializer.Serialize(file, model);
            }
        }
    }
}
