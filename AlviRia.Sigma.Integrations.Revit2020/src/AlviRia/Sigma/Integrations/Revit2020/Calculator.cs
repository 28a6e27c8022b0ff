/*
 * Converts quantities between Revit's internal foot-based values and metric or imperial display
 * units, scaling lengths by a per-foot factor, areas by its square and volumes by its cube. The
 * two public methods mirror each other for most units: one multiplies by a factor and the other
 * divides by the same factor. Any unit not listed passes through unchanged.
 */
using Autodesk.Revit.DB;
using System;

namespace AlviRia.Sigma.Integrations.Revit2020 {
    public static class Calculator {

        /// <summary>
        /// Each constant is the size of one foot in the named unit, and the area and volume cases
        /// raise it to the second or third power.
        /// </summary>
        private const double footInMillimeters = 304.8;
        private const double footInCentimeters = 30.48;
        private const double footInYards = 0.3333;
        private const double footInMeters = 0.3048;

        /// <summary>
        /// Turns an internal value into the number shown in the given unit by multiplying, so 2
        /// feet in DUT_MILLIMETERS gives 2 × 304.8 = 609.6, and 10 square feet in DUT_SQUARE_METERS
        /// gives 10 × 0.3048² ≈ 0.929.
        /// </summary>
        public static double ConvertRevitQuantityToRealQuantity(double quantity, DisplayUnitType displayUnitType) {
            switch (displayUnitType) {
                case DisplayUnitType.DUT_MILLIMETERS:
                    return quantity * footInMillimeters;
                case DisplayUnitType.DUT_CENTIMETERS:
                    return quantity * footInCentimeters;
                case DisplayUnitType.DUT_METERS:
                    return quantity * footInMeters;
                case DisplayUnitType.DUT_SQUARE_MILLIMETERS:
                    return quantity * Math.Pow(footInMillimeters, 2);
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS:
                    return quantity * Math.Pow(footInCentimeters, 2);
                case DisplayUnitType.DUT_SQUARE_METERS:
                    return quantity * Math.Pow(footInMeters, 2);
                case DisplayUnitType.DUT_CUBIC_MILLIMETERS:
                    return quantity * Math.Pow(footInMillimeters, 3);
                case DisplayUnitType.DUT_CUBIC_CENTIMETERS:
                    return quantity * Math.Pow(footInCentimeters, 3);
                case DisplayUnitType.DUT_CUBIC_METERS:
                    return quantity * Math.Pow(footInMeters, 3);
                case DisplayUnitType.DUT_CUBIC_YARDS:
                    // With 0.3333 yards per foot, 27 cubic feet gives 27 × 0.3333³ ≈ 0.9997 rather
                    // than exactly 1.
                    return quantity * Math.Pow(footInYards, 3);
            }
            // Every unit not matched above, including degrees, comes back unscaled.
            return quantity;
        }

        /// <summary>
        /// Reverses the method above by dividing by the same factor, so 609.6 in DUT_MILLIMETERS
        /// becomes 2 internal units.
        /// </summary>
        public static double ConvertRealQuantityToRevitQuantity(double quantity, DisplayUnitType displayUnitType) {
            switch (displayUnitType) {
                case DisplayUnitType.DUT_MILLIMETERS:
                    return quantity / footInMillimeters;
                case DisplayUnitType.DUT_CENTIMETERS:
                    return quantity / footInCentimeters;
                case DisplayUnitType.DUT_METERS:
                    return quantity / footInMeters;
                case DisplayUnitType.DUT_SQUARE_MILLIMETERS:
                    return quantity / Math.Pow(footInMillimeters, 2);
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS:
                    return quantity / Math.Pow(footInCentimeters, 2);
                case DisplayUnitType.DUT_SQUARE_METERS:
                    return quantity / Math.Pow(footInMeters, 2);
                case DisplayUnitType.DUT_CUBIC_MILLIMETERS:
                    return quantity / Math.Pow(footInMillimeters, 3);
                case DisplayUnitType.DUT_CUBIC_CENTIMETERS:
                    return quantity / Math.Pow(footInCentimeters, 3);
                case DisplayUnitType.DUT_CUBIC_METERS:
                    return quantity / Math.Pow(footInMeters, 3);
                // Degree inputs are converted to radians by multiplying by π/180, so 90 becomes
                // π/2 ≈ 1.5708.
                case DisplayUnitType.DUT_DECIMAL_DEGREES:
                case (DisplayUnitType)160:
                    return quantity * (Math.PI / 180);
            }
            // Every other unit returns the input unchanged.
            return quantity;
        }
    }
}
