/*
 * Converts numbers between Revit's internal units and the display unit given by a ForgeTypeId, in
 * both directions. Lengths use a per-foot factor, areas use its square and volumes its cube, so
 * for each handled unit the two methods undo each other. Angles switch between radians and
 * degrees, and any unit that is not matched is returned unchanged.
 */
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public static class Calculator
    {
        /// <summary>
        /// Each factor is the amount of that unit in one foot, used as a multiplier going out and
        /// as a divisor coming back.
        /// </summary>
        private const double footInMillimeters = 304.8;
		private const double footInCentimeters = 30.48;
		private const double footInYards = 0.3333;
        private const double footInMeters = 0.3048;

		/// <summary>
		/// Checks the unit against each known id in turn and returns at the first match. Example: 2
		/// with Millimeters gives 2 * 304.8 = 609.6.
		/// </summary>
		public static double ConvertRevitQuantityToRealQuantity(double quantity, ForgeTypeId displayUnitType)
        {
            if (displayUnitType == UnitTypeId.Millimeters)
            {
                return quantity * footInMillimeters;
            }

            if (displayUnitType == UnitTypeId.Centimeters)
            {
                return quantity * footInCentimeters;
            }

            if (displayUnitType == UnitTypeId.Meters)
            {
                return quantity * footInMeters;
            }

            if (displayUnitType == UnitTypeId.SquareMillimeters)
            {
                // Areas scale by the square of the length factor, so 1 in SquareMillimeters
                // becomes 304.8^2 = 92903.04.
                return quantity * System.Math.Pow(footInMillimeters, 2);
            }

            if (displayUnitType == UnitTypeId.SquareCentimeters)
            {
                return quantity * System.Math.Pow(footInCentimeters, 2);
            }

            if (displayUnitType == UnitTypeId.SquareMeters)
            {
                return quantity * System.Math.Pow(footInMeters, 2);
            }

            if (displayUnitType == UnitTypeId.CubicMillimeters)
            {
                // Volumes scale by the cube of the length factor.
                return quantity * System.Math.Pow(footInMillimeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicCentimeters)
            {
                return quantity * System.Math.Pow(footInCentimeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicMeters)
            {
                return quantity * System.Math.Pow(footInMeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicYards)
            {
                // Uses the cube of footInYards, 0.3333^3 ≈ 0.037026.
                return quantity * System.Math.Pow(footInYards, 3);
            }

            // Internal angles are radians, so π gives 180.
            if ((displayUnitType == UnitTypeId.Degrees) || (displayUnitType == UnitTypeId.SlopeDegrees))
            {
                return quantity * (180.0 / System.Math.PI);
            }

            return quantity;
        }

        /// <summary>
        /// Divides by the same factors as the method above, so 609.6 in Millimeters comes back as
        /// 2. Each branch must stay paired with its counterpart, or values drift over a round trip.
        /// </summary>
        public static double ConvertRealQuantityToRevitQuantity(double quantity, ForgeTypeId displayUnitType)
        {
            if (displayUnitType == UnitTypeId.Millimeters)
            {
                return quantity / footInMillimeters;
            }

            if (displayUnitType == UnitTypeId.Centimeters)
            {
                return quantity / footInCentimeters;
            }

            if (displayUnitType == UnitTypeId.Meters)
            {
                return quantity / footInMeters;
            }

            if (displayUnitType == UnitTypeId.SquareMillimeters)
            {
                return quantity / System.Math.Pow(footInMillimeters, 2);
            }

            if (displayUnitType == UnitTypeId.SquareCentimeters)
            {
                return quantity / System.Math.Pow(footInCentimeters, 2);
            }

            if (displayUnitType == UnitTypeId.SquareMeters)
            {
                return quantity / System.Math.Pow(footInMeters, 2);
            }

            if (displayUnitType == UnitTypeId.CubicMillimeters)
            {
                return quantity / System.Math.Pow(footInMillimeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicCentimeters)
            {
                return quantity / System.Math.Pow(footInCentimeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicMeters)
            {
                return quantity / System.Math.Pow(footInMeters, 3);
            }

            if (displayUnitType == UnitTypeId.CubicYards)
            {
                return quantity / System.Math.Pow(footInYards, 3);
            }

            if ((displayUnitType == UnitTypeId.Degrees) || (displayUnitType == UnitTypeId.SlopeDegrees))
            {
                // Degrees go back to radians, so 90 becomes π/2, about 1.5708.
                return quantity * (System.Math.PI / 180.0);
            }

            // An unmatched unit passes through unchanged, as in the forward conversion.
            return quantity;
        }
    }
}
