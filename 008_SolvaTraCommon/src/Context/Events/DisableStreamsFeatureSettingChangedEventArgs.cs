namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The user switched the streams feature off (true) or on.
    /// </summary>
    public class DisableStreamsFeatureSettingChangedEventArgs : SolvaTraContextEventArgs
    {
        public DisableStreamsFeatureSettingChangedEventArgs(bool disableStreamsFeature)
        {
            DisableStreamsFeature = disableStreamsFeature;
        }

        public bool DisableStreamsFeature { get; private set; }

        protected override string GetArgsString()
        {
            return "Disable: " + DisableStreamsFeature;
        }
    }
}
