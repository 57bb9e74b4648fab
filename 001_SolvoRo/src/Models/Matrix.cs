using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolvoRo.Models
{
    /// <summary>
    /// The configurations matrix downloaded from the cloud (singleton), by code.
    /// </summary>
    public class Matrix
    {
        public static Matrix Instance { get; } = new Matrix();

        public Dictionary<string, Configuration> Configurations { get; } = new Dictionary<string, Configuration>();

        /// <summary>
        /// Loads the configurations saved as JSON (matrix.json).
        /// </summary>
        public bool ReadSavedMatrix(string json)
        {
            try
            {
                var configurations = JsonConvert.DeserializeObject<Dictionary<string, Configuration>>(json);
                if (configurations == null)
                    return false;

                Configurations.Clear();
                foreach (var configuration in configurations)
                    Configurations[configuration.Key] = configuration.Value;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
