/*
 * Data for one wellbeing view: arrival and departure times, an attendance comment and screen
 * width, lists of toileting, sleeping, bottle-feed, accident and medication entries, plus food and
 * drink. The lists stay null until assigned.
 */
using System.Collections.Generic;

namespace WelriVia.Models
{
    public class WellbeingModel
    {
        public string ArrivalTime { get; set; }
        public string DepartedTime { get; set; }
        public string AttendanceComment { get; set; }
        public int AttendanceScreenMaxWidth { get; set; }

        public List<DisplayToileting> Toileting { get; set; }
        public List<DisplaySleeping> Sleeping { get; set; }
        public List<DisplayBottleFeeds> BottleFeeds { get; set; }
        public List<DisplayAccident> Accidents { get; set; }
        public List<DisplayMedications> Medications { get; set; }
        public FoodDrink FoodAndDrink { get; set; }


    }
}
