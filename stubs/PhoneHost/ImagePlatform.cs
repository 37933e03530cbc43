// Stands for the phone's file and image platform, which throws on plain net10.0: a picked file
// opens from its path, and an image is kept and saved as it is. This stand-in does no downsizing.
using HarmonyLib;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;

namespace PhoneHost;

static class ImagePlatform
{
    static bool patched;

    public static void Patch()
    {
        if (patched)
            return;
        var harmony = new Harmony("PhoneHost.ImagePlatform");
        harmony.Patch(AccessTools.Method(typeof(FileBase), "PlatformOpenReadAsync"), new HarmonyMethod(typeof(ImagePlatform), nameof(OpenRead)));
        harmony.Patch(AccessTools.Method(typeof(PlatformImage), nameof(PlatformImage.Downsize), [typeof(float), typeof(bool)]), new HarmonyMethod(typeof(ImagePlatform), nameof(Downsize)));
        harmony.Patch(AccessTools.Method(typeof(PlatformImage), nameof(PlatformImage.Save)), new HarmonyMethod(typeof(ImagePlatform), nameof(Save)));
        patched = true;
    }

    static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    static bool Downsize(PlatformImage __instance, ref Microsoft.Maui.Graphics.IImage __result)
    {
        __result = __instance;
        return false;
    }

    static bool Save(PlatformImage __instance, Stream stream)
    {
        stream.Write(__instance.Bytes);
        return false;
    }
}
