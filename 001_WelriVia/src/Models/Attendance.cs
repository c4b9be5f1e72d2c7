using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model class for attendance
    /// </summary>
    public class Attendance
    {

        #region<<Properties>>

        /// <summary>
        /// Gets or sets the attendance_ i.
        /// </summary>
        /// <value>The attendance_ i.</value>
        public int Attendance_ID { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ pupil i.
        /// </summary>
        /// <value>The attendance_ pupil i.</value>
        public int Attendance_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ date.
        /// </summary>
        /// <value>The attendance_ date.</value>
        public DateTime Attendance_Date { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ arrival time.
        /// </summary>
        /// <value>The attendance_ arrival time.</value>
        public string Attendance_ArrivalTime { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ arrival signature.
        /// </summary>
        /// <value>The attendance_ arrival signature.</value>
        public string Attendance_ArrivalSignature { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ departure time.
        /// </summary>
        /// <value>The attendance_ departure time.</value>
        public string Attendance_DepartureTime { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ departure signature.
        /// </summary>
        /// <value>The attendance_ departure signature.</value>
        public string Attendance_DepartureSignature { get; set; }

        /// <summary>
        /// Gets or sets the attendance_ comment.
        /// </summary>
        /// <value>The attendance_ comment.</value>
        public string Attendance_Comment { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>

    }
}
