/*
 * Reports which features the connector given to the constructor supports by comparing its version
 * with fixed minimum versions. Each flag is recomputed on every read.
 */
using System;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    public partial class SupportedFeatures
    {
        public SupportedFeatures(Connector.SigmaConnector sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// Version compares major, minor, build and revision in that order, so 6.0.0.9334 and any
        /// later version enable Insight.
        /// </summary>
        private Version requiredVersionForInsight = new Version(6, 0, 0, 9334);
        private Version requiredVersionForUpdateFromLibrary = new Version(6, 0, 0, 9243);
        private Version requiredVersionForTypeCodingWithCustomField = new Version(6, 0, 0, 9614);

        public bool Insight
        {
            get
            {
                // A result of zero or more means equal or newer, so the exact minimum version
                // counts as supported.
                return _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;
            }
        }
        public bool UpdateFromLibrary
        {
            get
            {
                return _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;
            }
        }
        public bool TypeCodingWithCustomField
        {
            get
            {
                return _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
            }
        }
    }
}
