// Temporary, until Settings.cs (the catalogue issue) joins the build: Settings.cs declares the real
// DeviceSettings, which Device.cs holds. Delete this file and its line in MelreLor.csproj then.
namespace MelreLor
{
    public class DeviceSettings
    {
    }
}
