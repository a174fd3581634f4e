namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Defines Controller types.
    /// </summary>
    public enum ControllerType
    {
        /// <summary>
        /// First member is zero, so an unset value reads as Unknown.
        /// </summary>
        Unknown,
        RC,
        VC,
        RemoteVC,
        IRC5
    }
}
