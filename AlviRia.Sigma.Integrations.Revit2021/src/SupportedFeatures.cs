/*
 * Reports which optional Sigma features the connected Sigma supports by comparing the connector's
 * version with a fixed minimum version for each feature.
 */
using System;
using AlviRia.Sigma.Connector;

namespace AlviRia.Sigma.Integrations.Revit2021
{
    public partial class SupportedFeatures
    {
        public SupportedFeatures(SigmaConnector sigma)
        {
            // The connector is kept, and its version is read again on every property access.
            _sigma = sigma;
        }

        private Version requiredVersionForInsight = new Version(6, 0, 0, 9334);
        public bool Insight
        {
            // CompareTo compares all four version parts. For example, 6.0.0.9300 passes
            // UpdateFromLibrary (9243) but fails Insight (9334).
            get { return _sigma.Version.CompareTo(requiredVersionForInsight) >= 0; }
        }

        private Version requiredVersionForUpdateFromLibrary = new Version(6, 0, 0, 9243); 
        public bool UpdateFromLibrary
        {
            get { return _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0; } 
        }

        private Version requiredVersionForTypeCodingWithCustomField = new Version(6, 0, 0, 9614);
        public bool TypeCodingWithCustomField
        {
            get { return _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0; }
        }
    }
}
