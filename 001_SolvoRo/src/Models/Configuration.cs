/*
 * Holds a configuration package as a code and description plus display, controller and optional
 * second controller files, each a file name with its raw bytes. Properties are set only through
 * the constructors, so an instance does not change after creation.
 */
namespace SolvoRo.Models
{
    /// <summary>
    /// Model class for a configuration file.
    /// </summary>
    public class ConfigurationFile
    {
        public string FileName { get; private set; }
        public byte[] Data { get; private set; }

        public ConfigurationFile(string fileName, byte[] data)
        {
            this.FileName = fileName;
            // Stores the given array reference, not a copy, so later changes to that array show
            // through Data.
            this.Data = data;
        }
    }

    /// <summary>
    /// Configuration which contains display and controller files.
    /// </summary>
    public class Configuration
    {
        public string Code { get; private set; }
        public string Description { get; private set; }
        public ConfigurationFile Display { get; private set; }
        public ConfigurationFile Controller { get; private set; }
        public ConfigurationFile Controller2 { get; private set; }
        public bool? Multiple { get; private set; }
        public int? Subcode { get; private set; }
        public string SubcodeDescription { get; private set; }

        public string Controller2FileName
        {
            get
            {
                // Returns "--" when no second controller file was passed, giving a list or label
                // text to show instead of null.
                if (Controller2 == null)
                {
                    return "--";
                }
                else
                {
                    return Controller2.FileName;
                }
            }
        }

        public Configuration(string code, string description, ConfigurationFile display, ConfigurationFile controller, ConfigurationFile controller2, bool? multiple, int? subcode, string subcodeDescription)
        {
            this.Code = code;
            this.Description = description;
            this.Display = display;
            this.Controller = controller;
            this.Controller2 = controller2;
            this.Multiple = multiple;
            this.Subcode = subcode;
            this.SubcodeDescription = subcodeDescription;
        }
    }
}
