/*
 * Exposes a Windows Installer feature's description through IFeatureInfo. A null feature is
 * refused at construction, so Description never reads a null field.
 */
using System;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public sealed class FeatureInfoAdapter : IFeatureInfo {
        private readonly FeatureInfo feature;

        public FeatureInfoAdapter(FeatureInfo feature) {
            this.feature = feature ?? throw new ArgumentNullException(nameof(feature));
        }

        public string Description => feature.Description;
    }
}
