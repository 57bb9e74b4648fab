using System.Collections.Generic;

namespace SolvoRo.Models
{
    /// <summary>
    /// Model class that holds information regarding a dealer.
    /// </summary>
    public class Dealer
    {
        #region

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public List<string> Roles { get; set; }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Dealer()
        {

        }
    }
}
