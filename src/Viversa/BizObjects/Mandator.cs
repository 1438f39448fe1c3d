using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Viversa.Core.Enums;

namespace Viversa.BizObjects
{
    /// <summary>A mandator: the one XML file in the folder named after it under <see cref="ConfigAccessor.ConfigurationBasePath"/>.</summary>
    public class Mandator
    {
        public Guid Id { get; set; }

        public ViversaSettings ViversaSettings { get; set; } = new ViversaSettings();

        /// <summary>Loads the named mandator; null where its folder holds no XML file.</summary>
        public static Mandator Load(string name)
        {
            string folder = Path.Combine(ConfigAccessor.ConfigurationBasePath ?? string.Empty, name);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").FirstOrDefault() : null;
            if (file == null)
                return null;
            using (Stream stream = File.OpenRead(file))
            {
                return (Mandator)new XmlSerializer(typeof(Mandator)).Deserialize(stream);
            }
        }
    }

    public class ViversaSettings
    {
        public FeatureSettings Features { get; set; } = new FeatureSettings();
    }

    public class FeatureSettings
    {
        public TrainingSettings Trainings { get; set; } = new TrainingSettings();
    }

    public class TrainingSettings
    {
        public MailSettings MailSettings { get; set; } = new MailSettings();
    }

    public class MailSettings
    {
        /// <summary>EXCEL where the mandator's file doesn't set it.</summary>
        public ExportFormat ParticipantListExportFormat { get; set; }

        public ExportFormat GetParticipantListExportFormat()
        {
            return ParticipantListExportFormat;
        }
    }
}
