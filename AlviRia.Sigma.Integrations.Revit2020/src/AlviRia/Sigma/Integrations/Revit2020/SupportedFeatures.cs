/*
 * Reports which Sigma features the connected server supports by comparing the connector's version
 * with a fixed minimum version for each feature; every property reads the version again on each
 * access.
 */
using AlviRia.Sigma.Connector;
using System;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    public partial class SupportedFeatures
    {
        private Version requiredVersionForInsight;
        private Version requiredVersionForUpdateFromLibrary;
        private Version requiredVersionForTypeCodingWithCustomField;

        public SupportedFeatures(SigmaConnector sigma)
        {
            this.requiredVersionForInsight = new Version("6.0.0.9334");
            this.requiredVersionForUpdateFromLibrary = new Version("6.0.0.9243");
            this.requiredVersionForTypeCodingWithCustomField = new Version("6.0.0.9614");
            this._sigma = sigma;
        }
        public bool Insight
        {
            get
            {
                // True when the connector's version equals or exceeds the minimum, comparing
                // component by component; for example, 6.0.0.9300 enables UpdateFromLibrary (9243)
                // but not Insight (9334).
                return this._sigma.Version.CompareTo(this.requiredVersionForInsight) >= 0;
            }
        }
        public bool UpdateFromLibrary
        {
            get
            {
                return this._sigma.Version.CompareTo(this.requiredVersionForUpdateFromLibrary) >= 0;
            }
        }

        public bool TypeCodingWithCustomField {
            get {
                return this._sigma.Version.CompareTo(this.requiredVersionForTypeCodingWithCustomField) >= 0;
            }
        }
    }
}
