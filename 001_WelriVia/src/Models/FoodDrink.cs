using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model class for food and drink
    /// </summary>
    public class FoodDrink
    {

        #region<<Properties>>

        /// <summary>
        /// Gets or sets the food_ i.
        /// </summary>
        /// <value>The food_ i.</value>
        public int Food_ID { get; set; }

        /// <summary>
        /// Gets or sets the food_ pupil i.
        /// </summary>
        /// <value>The food_ pupil i.</value>
        public int Food_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the food_ date.
        /// </summary>
        /// <value>The food_ date.</value>
        public DateTime Food_Date { get; set; }

        /// <summary>
        /// Gets or sets the food_ breakfast amount.
        /// </summary>
        /// <value>The food_ breakfast amount.</value>
        public float Food_BreakfastAmount { get; set; }

        /// <summary>
        /// Gets or sets the food_ breakfast note.
        /// </summary>
        /// <value>The food_ breakfast note.</value>
        public string Food_BreakfastNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ morning snack.
        /// </summary>
        /// <value>The food_ morning snack.</value>
        public string Food_MorningSnack { get; set; }

        /// <summary>
        /// Gets or sets the food_ morning snack note.
        /// </summary>
        /// <value>The food_ morning snack note.</value>
        public string Food_MorningSnackNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ lunch amount.
        /// </summary>
        /// <value>The food_ lunch amount.</value>
        public float Food_LunchAmount { get; set; }

        /// <summary>
        /// Gets or sets the food_ lunch note.
        /// </summary>
        /// <value>The food_ lunch note.</value>
        public string Food_LunchNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ lunch dessert.
        /// </summary>
        /// <value>The food_ lunch dessert.</value>
        public string Food_LunchDessert { get; set; }

        /// <summary>
        /// Gets or sets the food_ lunch dessert note.
        /// </summary>
        /// <value>The food_ lunch dessert note.</value>
        public string Food_LunchDessertNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ afternoon snack.
        /// </summary>
        /// <value>The food_ afternoon snack.</value>
        public string Food_AfternoonSnack { get; set; }

        /// <summary>
        /// Gets or sets the food_ afternoon snack note.
        /// </summary>
        /// <value>The food_ afternoon snack note.</value>
        public string Food_AfternoonSnackNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ tea amount.
        /// </summary>
        /// <value>The food_ tea amount.</value>
        public float Food_TeaAmount { get; set; }

        /// <summary>
        /// Gets or sets the food_ tea note.
        /// </summary>
        /// <value>The food_ tea note.</value>
        public string Food_TeaNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ tea dessert.
        /// </summary>
        /// <value>The food_ tea dessert.</value>
        public string Food_TeaDessert { get; set; }

        /// <summary>
        /// Gets or sets the food_ tea dessert note.
        /// </summary>
        /// <value>The food_ tea dessert note.</value>
        public string Food_TeaDessertNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ small drink.
        /// </summary>
        /// <value>The food_ small drink.</value>
        public int Food_SmallDrink { get; set; }

        /// <summary>
        /// Gets or sets the food_ large drink.
        /// </summary>
        /// <value>The food_ large drink.</value>
        public int Food_LargeDrink { get; set; }

        /// <summary>
        /// Gets or sets the food_ drink note.
        /// </summary>
        /// <value>The food_ drink note.</value>
        public string Food_DrinkNote { get; set; }

        /// <summary>
        /// Gets or sets the food_ general commnt.
        /// </summary>
        /// <value>The food_ general commnt.</value>
        public string Food_GeneralCommnt { get; set; }

        #endregion<<Properties>>
    }
}
