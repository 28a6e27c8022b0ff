/*
 * Reports which optional features the connected Sigma build supports by comparing its version with
 * fixed minimum builds, recomputed on every property read.
 */
using AlviRia.Sigma.Connector;
using System;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    public partial class SupportedFeatures
    {
        private Version requiredVersionForInsight = new Version("6.0.0.9334");
        private Version requiredVersionForUpdateFromLibrary = new Version("6.0.0.9243");
        private Version requiredVersionForTypeCodingWithCustomField = new Version("6.0.0.9614");

        public SupportedFeatures(SigmaConnector sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// Equality counts as supported: 6.0.0.9334 enables Insight, while 6.0.0.9333 does not.
        /// </summary>
        public bool Insight => _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;
        public bool UpdateFromLibrary => _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;
        public bool TypeCodingWithCustomField => _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
    }
}
