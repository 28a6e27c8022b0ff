/*
 * Converts numeric values between Revit's internal units (feet, square feet, cubic feet and
 * radians) and the display unit given by a ForgeTypeId. The two methods mirror each other: each
 * tests the unit against the same list and applies the same factor, multiplying in one direction
 * and dividing in the other, so a round trip returns the input up to floating-point error. Units
 * not in the list pass through unchanged.
 */
using System;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    public static class Calculator
    {
        /// <summary>
        /// Length of one foot in each target unit; area and volume factors are these raised to the
        /// second and third power.
        /// </summary>
        private const double footInMillimeters = 304.8;
        private const double footInCentimeters = 30.48;
        private const double footInYards = 0.3333;
        private const double footInMeters = 0.3048;


        /// <summary>
        /// Maps a value in internal units to the display unit, e.g. 10 ft as Millimeters gives
        /// 3048, and 1 square foot as SquareMeters gives 0.3048² = 0.09290304.
        /// </summary>
        public static double ConvertRevitQuantityToRealQuantity(double quantity, ForgeTypeId displayUnitType)
        {
            if (displayUnitType == UnitTypeId.Millimeters)
                return quantity * footInMillimeters;
            
            if (displayUnitType == UnitTypeId.Centimeters)
                return quantity * footInCentimeters;
            
            if (displayUnitType == UnitTypeId.Meters)
                return quantity * footInMeters;

            if (displayUnitType == UnitTypeId.SquareMillimeters)
                return quantity * Math.Pow(footInMillimeters, 2);
            
            if (displayUnitType == UnitTypeId.SquareCentimeters)
                return quantity * Math.Pow(footInCentimeters, 2);
            
            if (displayUnitType == UnitTypeId.SquareMeters)
                return quantity * Math.Pow(footInMeters, 2);

            if (displayUnitType == UnitTypeId.CubicMillimeters)
                return quantity * Math.Pow(footInMillimeters, 3);
            
            if (displayUnitType == UnitTypeId.CubicCentimeters)
                return quantity * Math.Pow(footInCentimeters, 3);
            
            if (displayUnitType == UnitTypeId.CubicMeters)
                return quantity * Math.Pow(footInMeters, 3);

            // Uses 0.3333³ ≈ 0.037026, so 27 cubic feet gives about 0.9997.
            if (displayUnitType == UnitTypeId.CubicYards)
                return quantity * Math.Pow(footInYards, 3);

            // Both degree kinds convert from radians, so π gives 180.
            if (displayUnitType == UnitTypeId.Degrees || displayUnitType == UnitTypeId.SlopeDegrees)
                return quantity * (180 / Math.PI);
            
            // Any other unit, feet included, is returned as given.
            return quantity;

        }


        /// <summary>
        /// Inverse of ConvertRevitQuantityToRealQuantity: 3048 Millimeters gives 10 ft, and 90
        /// Degrees gives π/2 ≈ 1.5708 radians.
        /// </summary>
        public static double ConvertRealQuantityToRevitQuantity(double quantity, ForgeTypeId displayUnitType)
        {
            if (displayUnitType == UnitTypeId.Millimeters)
                return quantity / footInMillimeters;
            
            if (displayUnitType == UnitTypeId.Centimeters)
                return quantity / footInCentimeters;
            
            if (displayUnitType == UnitTypeId.Meters)
                return quantity / footInMeters;

            if (displayUnitType == UnitTypeId.SquareMillimeters)
                return quantity / Math.Pow(footInMillimeters, 2);

            if (displayUnitType == UnitTypeId.SquareCentimeters)
                return quantity / Math.Pow(footInCentimeters, 2);

            if (displayUnitType == UnitTypeId.SquareMeters)
                return quantity / Math.Pow(footInMeters, 2);

            if (displayUnitType == UnitTypeId.CubicMillimeters)
                return quantity / Math.Pow(footInMillimeters, 3);

            if (displayUnitType == UnitTypeId.CubicCentimeters)
                return quantity / Math.Pow(footInCentimeters, 3);

            if (displayUnitType == UnitTypeId.CubicMeters)
                return quantity / Math.Pow(footInMeters, 3);
            
            if (displayUnitType == UnitTypeId.CubicYards)
                return quantity / Math.Pow(footInYards, 3);

            if (displayUnitType == UnitTypeId.Degrees || displayUnitType == UnitTypeId.SlopeDegrees)
                return quantity * (Math.PI / 180);

            return quantity;
        }

    }
}
