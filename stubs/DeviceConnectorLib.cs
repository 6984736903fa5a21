// Stand-in for the NMDS COM type library DeviceConnectorLib, which can't be had here.
namespace DeviceConnectorLib
{
    public interface INMDevSDeviceInfo { }
    public interface INMDSDeviceControl { }
    public interface INMDevSPlaceholderTranslator { }
}
