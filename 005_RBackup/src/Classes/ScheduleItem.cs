namespace RBackup.Classes
{
    /// <summary>
    /// Class for handling Schedule Items
    /// </summary>
    public class ScheduleItem
    {
        /// <summary>
        /// Gets or Sets schedule item time
        /// </summary>
        public string ScheduleTime { get; set; }
        
        /// <summary>
        /// Gets or Sets Scheduled item is Enabled
        /// </summary>
        public bool Enabled { get; set; }
        
        /// <summary>
        /// Gets or Sets Monday is scheduled
        /// </summary>
        public bool Mon { get; set; }

        /// <summary>
        /// Gets or Sets Tuesday is scheduled
        /// </summary>
        public bool Tue { get; set; }

        /// <summary>
        /// Gets or Sets Wednesday is scheduled
        /// </summary>
        public bool Wed { get; set; }

        /// <summary>
        /// Gets or Sets Thursday is scheduled
        /// </summary>
        public bool Thu { get; set; }

        /// <summary>
        /// Gets or Sets Friday is scheduled
        /// </summary>
        public bool Fri { get; set; }

        /// <summary>
        /// Gets or Sets Saturday is scheduled
        /// </summary>
        public bool Sat { get; set; }

        /// <summary>
        /// Gets or Sets Sunday is scheduled
        /// </summary>
        public bool Sun { get; set; }

        /// <summary>
        /// Gets or Sets Daily schedule item
        /// </summary>
        public bool Daily { get; set; }

        /// <summary>
        /// Gets or Sets Weekly schedule item
        /// </summary>
        public bool Weekly { get; set; }

        /// <summary>
        /// Gets or Sets Monthly schedule item
        /// </summary>
        public bool Monthly { get; set; }

        /// <summary>
        /// Constructor for schedule item class
        /// </summary>
        public ScheduleItem()
        {
            // Only the time is set. Every day and frequency flag starts false, so a new item
            // selects no days until they are set.
            ScheduleTime = "";
        }
    }
}
