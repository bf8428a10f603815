/*
 * Tests the engine's foundation pieces against real files and devices: settings surviving a
 * reload, audio playback and fades, storage files in sub-folders, copying a packaged file into
 * storage, missing resources, the binary reader and writer, matrix order and rectangle
 * intersection. Tests that touch storage first call FreshStorage, which points storage at a new
 * empty folder and initializes it. The audio test drives AudioManager through its private
 * initializer, then calls Update with elapsed times it builds itself.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Noodles;
using Noodles.Audio;
using Noodles.Game;
using Noodles.IO;
using Xunit;

namespace Tests
{
    // Storage is process-wide static state, so these run one at a time with the tests that start
    // the game.
    [Collection("Graphics")]
    public class FoundationTests
    {
        // Each test gets its own empty storage folder through NOODLES_STORAGE.
        private static void FreshStorage()
        {
            // The GUID in "N" form, 32 hex digits, makes the folder name unique, so nothing from
            // another test or run is found there.
            string dir = Path.Combine(Path.GetTempPath(), "noodles-" + Guid.NewGuid().ToString("N"));
            // The variable is set before PersistentStorage.Initialize so that it applies to the
            // storage this call sets up.
            Environment.SetEnvironmentVariable("NOODLES_STORAGE", dir);
            PersistentStorage.Initialize(new NoodlesGame("FoundationTests"));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            FreshStorage();
            NoodlesGame shell = new NoodlesGame("FoundationTests");
            PersistentSettings.Initialize(shell);
            // Nothing has been stored yet in the fresh folder.
            Assert.False(PersistentSettings.ContainsKey("cash"));

            // A string setting never given a value is stored as empty, and the ones after it keep.
            PersistentSettings.SetString("nickname", null);
            PersistentSettings.SetInt32("cash", 1250);
            PersistentSettings.SetString("name", "Ann");
            PersistentSettings.SetBool("sound", true);
            // Syncronize writes the values out, and the reload below has only that write to read
            // from.
            PersistentSettings.Syncronize();

            // A new run starts from the file alone.
            PersistentSettings.Clear();
            PersistentSettings.Initialize(shell);
            Assert.Equal(1250, PersistentSettings.GetInt("cash"));
            // The null given for nickname reads back as an empty string.
            Assert.Equal("", PersistentSettings.GetString("nickname"));
            Assert.Equal("Ann", PersistentSettings.GetString("name"));
            Assert.True(PersistentSettings.GetBool("sound"));
        }

        [Fact]
        public void OfflineAchievementsSurviveARestart()
        {
            FreshStorage();
            NoodlesGame shell = new NoodlesGame("FoundationTests");
            InternalPersistentSettings.Initialize(shell);
            InternalPersistentSettings.SetBool("ach_strike", true);
            InternalPersistentSettings.Syncronize();

            // No Clear here: Initialize alone is expected to reload what Syncronize wrote.
            InternalPersistentSettings.Initialize(shell);
            Assert.True(InternalPersistentSettings.GetBool("ach_strike"));
            // A key that was never set reads back as false.
            Assert.False(InternalPersistentSettings.GetBool("ach_spare"));
        }

        /// <summary>
        /// UnsafeAccessor binds to AudioManager's private static Initialize; for a static method
        /// the first parameter only names the type, so its value is ignored and null is passed.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.StaticMethod, Name = "Initialize")]
        static extern bool InitializeAudio(AudioManager manager, IServiceProvider services);

        /// <summary>
        /// Builds a game time that carries only an elapsed span of ms milliseconds, with total time
        /// zero, for driving updates by hand.
        /// </summary>
        static Noodles.Game.GameTime Elapsed(int ms)
        {
            Noodles.Game.GameTime time = new Noodles.Game.GameTime();
            time.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
            return time;
        }

        [Fact]
        public void SoundsPlayOnceAndKeepTheirVolumeAfterAFadeOut()
        {
            // An earlier game in the process left OpenAL marked as started.
            GameDriver.RestartSound();
            using (TestHost game = new TestHost())
            {
                InitializeAudio(null, game.Services);
                // Fewer categories than before: the extra ones go.
                AudioManager.SetNumberOfCategories(3);
                AudioManager.SetNumberOfCategories(1);
                // The one remaining category starts at full volume.
                Assert.Equal(1f, AudioManager.GetVolume(0));

                // Played again while it plays, it is still one sound.
                SoundObject sound = AudioManager.CreateSoundObject("Sound/button", 0);
                sound.SetVolume(0.8f);
                sound.Play();
                sound.Play();
                // The second Play does not start a second copy of the sound.
                Assert.Equal(1, AudioManager.NumSoundsPlaying());

                // A fade-out ends stopped, and the next play, faded in, comes up to its volume.
                sound.Stop(100);
                // 150 ms covers the 100 ms fade, so a single update finishes the stop.
                AudioManager.Update(Elapsed(150));
                Assert.True(sound.IsStopped());
                // GetVolume still reports the 0.8 that was set before the fade-out.
                Assert.Equal(0.8f, sound.GetVolume());
                sound.Play(false, 100);
                AudioManager.Update(Elapsed(150));
                // After 150 ms the 100 ms fade-in is over, and the volume is back at 0.8 rather
                // than left part way.
                Assert.Equal(0.8f, sound.GetVolume());
            }
        }

        [Fact]
        public void StorageFilesAreFoundInSubFoldersAndReadBack()
        {
            FreshStorage();
            // The path holds a sub-folder, Editor, which is created through storage rather than by
            // the test.
            Noodles.IO.FileStream s = PersistentStorage.GetFileStream("Editor/level.xml", Noodles.IO.FileMode.CreateNew);
            byte[] data = { 1, 2, 3 };
            s.Write(data, 0, data.Length);
            s.Dispose();

            Assert.True(PersistentStorage.FileExists("Editor/level.xml"));
            // File names are listed with forward slashes, relative to the storage folder.
            Assert.Contains("Editor/level.xml", PersistentStorage.GetFilesNames());

            s = PersistentStorage.GetFileStream("Editor/level.xml", Noodles.IO.FileMode.Open);
            Assert.Equal(3, s.Length());
            // Seek returns the new position; the byte read next is the third one written, value 3.
            Assert.Equal(2, s.Seek(2, Noodles.IO.SeekOrigin.Begin));
            Assert.Equal(3, s.ReadByte());
            s.Dispose();
        }

        [Fact]
        public void CloudFileCopiesThePackagedFileOnlyWhenStorageLacksIt()
        {
            FreshStorage();
            // The test writes the packaged file into the build output's Content/Data itself, so it
            // exists only while this test runs.
            string packaged = Path.Combine(AppContext.BaseDirectory, "Content", "Data", "foundation-test.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(packaged));
            File.WriteAllText(packaged, "<config/>");
            try
            {
                // Storage lacks the file, so this sync copies the packaged one in.
                CloudFile.Syncronize("Data/foundation-test.xml");
                Noodles.IO.FileStream s = PersistentStorage.GetFileStream("Data/foundation-test.xml", Noodles.IO.FileMode.Open);
                Assert.Equal("<config/>", new StreamReader(s.BaseStream()).ReadToEnd());
                s.Dispose();

                // A copy already in storage is kept.
                File.WriteAllText(packaged, "<newer/>");
                CloudFile.Syncronize("Data/foundation-test.xml");
                s = PersistentStorage.GetFileStream("Data/foundation-test.xml", Noodles.IO.FileMode.Open);
                Assert.Equal("<config/>", new StreamReader(s.BaseStream()).ReadToEnd());
                s.Dispose();
            }
            finally
            {
                // Removed even if an assert fails, so later tests and runs never find it.
                File.Delete(packaged);
            }
        }

        [Fact]
        public void MissingResourceGivesNull()
        {
            // A missing resource gives null rather than an exception.
            Assert.Null(Noodles.IO.FileStream.OpenResource("Models/no-such-model.pod"));
        }

        [Fact]
        public void SevenBitIntsAndStringsRoundTrip()
        {
            Noodles.IO.MemoryStream stream = new Noodles.IO.MemoryStream();
            Noodles.IO.BinaryWriter writer = new Noodles.IO.BinaryWriter(stream);
            // Seven value bits go in each byte, so 0 and 127 take one byte, 300 (nine bits) takes
            // two, and int.MaxValue (31 bits) takes five.
            writer.Write7BitEncoded(0);
            writer.Write7BitEncoded(127);
            writer.Write7BitEncoded(300);
            writer.Write7BitEncoded(int.MaxValue);
            writer.WriteString("héllo");
            writer.WriteInt16(-2);
            // The string's share is 2 + 6, where 6 is the UTF-8 bytes of "héllo" (é takes two);
            // the final 2 is the Int16.
            Assert.Equal(1 + 1 + 2 + 5 + 2 + 6 + 2, stream.Length());

            stream.Seek(0, Noodles.IO.SeekOrigin.Begin);
            Noodles.IO.BinaryReader reader = new Noodles.IO.BinaryReader(stream);
            Assert.Equal(0, reader.Read7BitEncoded());
            Assert.Equal(127, reader.Read7BitEncoded());
            Assert.Equal(300, reader.Read7BitEncoded());
            Assert.Equal(int.MaxValue, reader.Read7BitEncoded());
            Assert.Equal("héllo", reader.ReadString());
            Assert.Equal(-2, reader.ReadInt16());
            // The chunk scanners stop on -1 at the end of the stream.
            Assert.Equal(-1, reader.ReadInt32());
        }

        /// <summary>
        /// Compares each component to 4 decimal places, which absorbs float rounding in the
        /// rotation.
        /// </summary>
        private static void Near(Noodles.Vector3 expected, Noodles.Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 4);
            Assert.Equal(expected.Y, actual.Y, 4);
            Assert.Equal(expected.Z, actual.Z, 4);
        }

        [Fact]
        public void MatricesApplyLeftToRightOnRowVectors()
        {
            // Scale 2, then a quarter turn about Y (X goes to -Z), then a move of 1 along X.
            Noodles.Matrix m = Noodles.Matrix.CreateMatrix(new Noodles.Vector3(0, Noodles.Math.ToRadians(90), 0),
                new Noodles.Vector3(2, 2, 2), new Noodles.Vector3(1, 0, 0));
            // Traced: (1,0,0) scales to (2,0,0), turns to (0,0,−2), then moves to (1,0,−2).
            Near(new Noodles.Vector3(1, 0, -2), Noodles.Vector3.Transform(new Noodles.Vector3(1, 0, 0), m));

            // In-place Multiply appends: child * parent moves by the child first.
            Noodles.Matrix child = Noodles.Matrix.CreateTranslate(0, 0, 5);
            child.Multiply(m);
            // (1,0,0) moves to (1,0,5), scales to (2,0,10), turns to (10,0,-2), moves to (11,0,-2).
            Near(new Noodles.Vector3(11, 0, -2), Noodles.Vector3.Transform(new Noodles.Vector3(1, 0, 0), child));

            // A matrix times its inverse leaves a point where it was (the bone path).
            Noodles.Matrix inverse = m;
            inverse.Invert();
            Noodles.Vector3 p = new Noodles.Vector3(3, -4, 7);
            p.Transform(m);
            // Uses the in-place Vector3.Transform, so p itself carries the result from one step to
            // the next.
            p.Transform(inverse);
            Near(new Noodles.Vector3(3, -4, 7), p);
        }

        [Fact]
        public void EmptyIntersectionHasNoSize()
        {
            Noodles.Rectangle r = Noodles.Rectangle.Intersect(new Noodles.Rectangle(0, 0, 10, 10), new Noodles.Rectangle(20, 0, 5, 5));
            Assert.Equal(0, r.Width);
            // The rectangles lie 10 apart along X and share nothing, so both sizes are zero.
            Assert.Equal(0, r.Height);
            // The overlap of (0,0)–(10,10) and (5,5)–(15,15) is the 5×5 square starting at (5,5).
            Assert.Equal(new Noodles.Rectangle(5, 5, 5, 5), Noodles.Rectangle.Intersect(new Noodles.Rectangle(0, 0, 10, 10), new Noodles.Rectangle(5, 5, 10, 10)));
        }
    }
}
