namespace Acquire.Library.Automation
{
    using System;

    using Acquire.Library.Database;

    /// <summary>
    /// Acquire Form table.
    /// </summary>
    public class FormDef : IFormDef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormDef"/> class.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="name"></param>
        /// <param name="enabled"></param>
        public FormDef(string category, string name, bool enabled)
        {
            this.Category = category;
            this.Name = name;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Gets or sets the form name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the form category
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets the form id
        /// </summary>
        public string Id
        {
            get
            {
                // For example, category "Drill" and name "Log" give "Drill_Log". Different pairs
                // can collide when a part contains an underscore.
                return FormattableString.Invariant($"{this.Category}_{this.Name}");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
