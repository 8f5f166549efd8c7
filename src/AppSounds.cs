/*
 * Plays a sound file found under the application's base directory, doing nothing when the file is
 * absent or playback throws.
 */
using System;
using System.IO;
using System.Media;

namespace Galretor;

internal static class AppSounds
{
    private static SoundPlayer? _current;

    public static void Play(string relativePathUnderBaseDirectory)
    {
        try
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePathUnderBaseDirectory);
            if (!File.Exists(path)) return;
            _current = new SoundPlayer(path);
            // SoundPlayer.Play plays asynchronously, so this returns before the sound ends.
            _current.Play();
        }
        catch
        {
            // Ignore playback failures
        }
    }
}
