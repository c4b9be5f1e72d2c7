using System;
using System.Globalization;

namespace WelriVia.Models
{
    /// <summary>
    /// Model for the config key
    /// </summary>
    public static class ConfigKey
    {
        /// <summary>
        /// Gets or sets the _ portal observation filter.
        /// </summary>
        /// <value>The _ portal observation filter.</value>
        public static string _PortalObservationFilter { get; set; }


        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> portal observation filter.
        /// </summary>
        /// <value><c>true</c> if portal observation filter; otherwise, <c>false</c>.</value>
        public static bool PortalObservationFilter
        {
            // Convert.ToInt32 returns 0 for a null string, so a missing setting reads as false.
            // Only the value 1 counts as true. Non-numeric text throws FormatException.
            get { return Convert.ToInt32(_PortalObservationFilter) == 1; }
        }

        /// <summary>
        /// Gets or sets the _ portal open date.
        /// </summary>
        /// <value>The _ portal open date.</value>
        public static string _PortalOpenDate { get; set; }

        /// <summary>
        /// Gets the portal open date.
        /// </summary>
        /// <value>The portal open date.</value>
        public static DateTime PortalOpenDate
        {
            // The raw value must be exactly day/month/four-digit-year, such as "05/09/2023". Null
            // throws ArgumentNullException and any other layout throws FormatException. The
            // invariant culture keeps parsing the same whatever the device locale is.
            get { return DateTime.ParseExact(_PortalOpenDate, "dd/MM/yyyy", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets or sets the _ portal close option.
        /// </summary>
        /// <value>The _ portal close option.</value>
        public static string _PortalCloseOption { get; set; }

        /// <summary>
        /// Gets the portal close option.
        /// </summary>
        /// <value>The portal close option.</value>
        public static int PortalCloseOption
        {
            // A null value gives 0 and non-numeric text throws. The getter does no range check on
            // the result.
            get { return Convert.ToInt32(_PortalCloseOption); }
        }

        /// <summary>
        /// Gets or sets the _ hide observation author.
        /// </summary>
        /// <value>The _ hide observation author.</value>
        public static string _HideObservationAuthor { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> hide observation author.
        /// </summary>
        /// <value><c>true</c> if hide observation author; otherwise, <c>false</c>.</value>
        public static bool HideObservationAuthor
        {
            get
            {
                // The value must be "true" or "false" in any case. ToLower throws on null before
                // conversion, so each flag of this form must be loaded before it is read. Values
                // such as "1" or "yes" throw FormatException.
                return Convert.ToBoolean(_HideObservationAuthor.ToLower());
            }
        }

        /// <summary>
        /// Gets or sets the _ print parent portal.
        /// </summary>
        /// <value>The _ print parent portal.</value>
        public static string _PrintParentPortal { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> print parent portal.
        /// </summary>
        /// <value><c>true</c> if print parent portal; otherwise, <c>false</c>.</value>
        public static bool PrintParentPortal
        {
            // This follows the same rule as HideObservationAuthor: null throws, and only true or
            // false text is accepted.
            get { return Convert.ToBoolean(_PrintParentPortal.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ portal observation start date.
        /// </summary>
        /// <value>The _ portal observation start date.</value>
        public static string _PortalObservationStartDate { get; set; }

        /// <summary>
        /// Gets the portal observation start date.
        /// </summary>
        /// <value>The portal observation start date.</value>
        public static DateTime PortalObservationStartDate
        {
            // This uses the dd/MM/yyyy format and throws on null or on any other layout.
            get { return DateTime.ParseExact(_PortalObservationStartDate, "dd/MM/yyyy", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets or sets the _ portal close date.
        /// </summary>
        /// <value>The _ portal close date.</value>
        public static string _PortalCloseDate { get; set; }

        /// <summary>
        /// Gets the portal close date.
        /// </summary>
        /// <value>The portal close date.</value>
        public static DateTime PortalCloseDate
        {
            // This uses the dd/MM/yyyy format and throws on null or on any other layout.
            get { return DateTime.ParseExact(_PortalCloseDate, "dd/MM/yyyy", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets or sets the _ last term date.
        /// </summary>
        /// <value>The _ last term date.</value>
        public static string _LastTermDate { get; set; }

        /// <summary>
        /// Gets the last term date.
        /// </summary>
        /// <value>The last term date.</value>
        public static DateTime LastTermDate
        {
            // This uses the dd/MM/yyyy format and throws on null or on any other layout.
            get { return DateTime.ParseExact(_LastTermDate, "dd/MM/yyyy", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets or sets the _ parent portal show achievement.
        /// </summary>
        /// <value>The _ parent portal show achievement.</value>
        public static string _ParentPortalShowAchievement { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> parent portal show achievement.
        /// </summary>
        /// <value><c>true</c> if parent portal show achievement; otherwise, <c>false</c>.</value>
        public static bool ParentPortalShowAchievement
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ParentPortalShowAchievement.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ parent portal show age bands.
        /// </summary>
        /// <value>The _ parent portal show age bands.</value>
        public static string _ParentPortalShowAgeBands { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> parent portal show age bands.
        /// </summary>
        /// <value><c>true</c> if parent portal show age bands; otherwise, <c>false</c>.</value>
        public static bool ParentPortalShowAgeBands
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ParentPortalShowAgeBands.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ real time daily summary.
        /// </summary>
        /// <value>The _ real time daily summary.</value>
        public static string _RealTimeDailySummary { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> real time daily summary.
        /// </summary>
        /// <value><c>true</c> if real time daily summary; otherwise, <c>false</c>.</value>
        public static bool RealTimeDailySummary
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_RealTimeDailySummary.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ video face markers.
        /// </summary>
        /// <value>The _ video face markers.</value>
        public static string _VideoFaceMarkers { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> video face markers.
        /// </summary>
        /// <value><c>true</c> if video face markers; otherwise, <c>false</c>.</value>
        public static bool VideoFaceMarkers
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_VideoFaceMarkers.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ parent portal hide assessment.
        /// </summary>
        /// <value>The _ parent portal hide assessment.</value>
        public static string _ParentPortalHideAssessment { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> parent portal hide assessment.
        /// </summary>
        /// <value><c>true</c> if parent portal hide assessment; otherwise, <c>false</c>.</value>
        public static bool ParentPortalHideAssessment
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ParentPortalHideAssessment.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ parent portal hide next steps.
        /// </summary>
        /// <value>The _ parent portal hide next steps.</value>
        public static string _ParentPortalHideNextSteps { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> parent portal hide next steps.
        /// </summary>
        /// <value><c>true</c> if parent portal hide next steps; otherwise, <c>false</c>.</value>
        public static bool ParentPortalHideNextSteps
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ParentPortalHideNextSteps.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ show parent archived pupil.
        /// </summary>
        /// <value>The _ show parent archived pupil.</value>
        public static string _ShowParentArchivedPupil { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> show parent archived pupil.
        /// </summary>
        /// <value><c>true</c> if show parent archived pupil; otherwise, <c>false</c>.</value>
        public static bool ShowParentArchivedPupil
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ShowParentArchivedPupil.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the mobile top x obs.
        /// </summary>
        /// <value>The mobile top x obs.</value>
        public static string MobileTopXObs { get; set; }

        /// <summary>
        /// Gets or sets the _ parent portal hide voice comments.
        /// </summary>
        /// <value>The _ parent portal hide voice comments.</value>
        public static string _ParentPortalHideVoiceComments { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> parent portal hide voice comments.
        /// </summary>
        /// <value><c>true</c> if parent portal hide voice comments; otherwise, <c>false</c>.</value>
        public static bool ParentPortalHideVoiceComments
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_ParentPortalHideVoiceComments.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ allow home observations.
        /// </summary>
        /// <value>The _ allow home observations.</value>
        public static string _AllowHomeObservations { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> allow home observations.
        /// </summary>
        /// <value><c>true</c> if allow home observations; otherwise, <c>false</c>.</value>
        public static bool AllowHomeObservations
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_AllowHomeObservations.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ allow end of year reports.
        /// </summary>
        /// <value>The _ allow end of year reports.</value>
        public static string _AllowEndOfYearReports { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> allow end of year reports.
        /// </summary>
        /// <value><c>true</c> if allow end of year reports; otherwise, <c>false</c>.</value>
        public static bool AllowEndOfYearReports
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_AllowEndOfYearReports.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ allow flip books.
        /// </summary>
        /// <value>The _ allow flip books.</value>
        public static string _AllowFlipBooks { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> allow flip books.
        /// </summary>
        /// <value><c>true</c> if allow flip books; otherwise, <c>false</c>.</value>
        public static bool AllowFlipBooks
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_AllowFlipBooks.ToLower()); }
        }

        /// <summary>
        /// Gets or sets the _ allow parent portal wellbeing.
        /// </summary>
        /// <value>The _ allow parent portal wellbeing.</value>
        public static string _AllowParentPortalWellbeing { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:WelriVia.Models.ConfigKey"/> allow parent portal wellbeing.
        /// </summary>
        /// <value><c>true</c> if allow parent portal wellbeing; otherwise, <c>false</c>.</value>
        public static bool AllowParentPortalWellbeing
        {
            // The getter throws if the raw value is null or is not true or false text.
            get { return Convert.ToBoolean(_AllowParentPortalWellbeing.ToLower()); }
        }
        /// <summary>
        /// Gets or sets the _ request date.
        /// </summary>
        /// <value>The _ request date.</value>
        public static string _RequestDate { get; set; }

        /// <summary>
        /// Gets the request date.
        /// </summary>
        /// <value>The request date.</value>
        public static DateTime RequestDate
        {
            // This uses the same dd/MM/yyyy rule as the other dates, so a null or differently
            // formatted value throws when read.
            get { return DateTime.ParseExact(_RequestDate, "dd/MM/yyyy", CultureInfo.InvariantCulture); }
        }
    }
}
