/*
 * Tests helper types of SmmBasics with xUnit, from collections and formatting through file helpers
 * to locks, waits, profilers and tracing. xUnit builds a new instance for each test, so the
 * constructor gives each test its own empty temp folder and Dispose removes it with everything
 * written there. Only the file tests use that folder. The threaded tests bound each wait with a
 * Join timeout, so a hang fails the test instead of stalling the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellemex.Framework.SmmBasics.Extensions;
using Ellemex.Framework.SmmBasics.Helper;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// The GUID in N form keeps the folders of test instances apart, even when tests run at the
        /// same time.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "smm-helper-" + Guid.NewGuid().ToString("N"));

        public HelperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so the files the tests wrote go with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BagCountsItemsAndRefusesToRemoveAnAbsentOne()
        {
            var bag = new Bag<string>();
            bag.Add("a");
            bag.Add("a");
            bag.Add("b");
            // Three adds of two distinct items: HowMany counts one item, NumberOfDifferentEntries
            // counts the distinct ones and Count counts all of them.
            Assert.Equal(2, bag.HowMany("a"));
            Assert.Equal(2, bag.NumberOfDifferentEntries);
            Assert.Equal(3, bag.Count);

            bag.Remove("a");
            bag.Remove("b");
            Assert.Equal(1, bag.HowMany("a"));
            Assert.Equal(0, bag.HowMany("b"));
            // Once "b" is down to zero, removing it again throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => bag.Remove("b"));
        }

        [Fact]
        public void DebugHelperFormatsValuesAndStackTraces()
        {
            // Booleans print as single letters, a null bool? as "?", numbers plainly and a null
            // object as "(null)".
            Assert.Equal("T", true.DebugString());
            Assert.Equal("F", ((bool?)false).DebugString());
            Assert.Equal("?", ((bool?)null).DebugString());
            Assert.Equal("-12", ((short)-12).DebugString());
            Assert.Equal("1234567", 1234567.DebugString());
            Assert.Equal("9876543210", 9876543210L.DebugString());
            Assert.Equal("(null)", ((object)null).DebugString());
            // 1 h 2 min 3 s gives 1h02'03" with the minutes padded to two digits; 5 s leaves the
            // hours and minutes out.
            Assert.Equal("1h02'03\"", new TimeSpan(1, 2, 3).DebugString());
            Assert.Equal("5\"", TimeSpan.FromSeconds(5).DebugString());
            // The trace is taken inside this method, so its name must appear in it.
            Assert.Contains("DebugHelperFormatsValuesAndStackTraces", DebugHelper.GetStackTrace());
        }

        [Fact]
        public void CustomExtensionsTellEmptinessAndValidIndexes()
        {
            // Called on a null array through the extension, the check gives true instead of
            // throwing.
            Assert.True(((int[])null).IsNullOrEmpty());
            Assert.True(new int[0].IsNullOrEmpty());
            Assert.False(new[] { 1 }.IsNullOrEmpty());

            var list = new List<int> { 1, 2 };
            // For a list of two, only 0 and 1 are valid; 2 and -1 are not.
            Assert.True(list.IsValidIndex(1));
            Assert.False(list.IsValidIndex(2));
            Assert.False(list.IsValidIndex(-1));
        }

        [Fact]
        public void FileInfoExtensionsReadAndSetTimes()
        {
            string file = Path.Combine(folder, "f.txt");
            File.WriteAllText(file, "x");
            // Whole seconds in UTC, so the value compares equal after a trip through the file
            // system.
            var time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);

            FileInfoExtensions.SafeSetLastWriteTimeUtc(file, time);

            Assert.Equal(time, FileInfoExtensions.SafeGetLastWriteTimeUtc(file));
            Assert.Equal(time, new FileInfo(file).SafeLastWriteTimeUtc());
            // Creation time is only checked against DateTime.MinValue, which is what a null
            // FileInfo gives below.
            Assert.NotEqual(DateTime.MinValue, new FileInfo(file).SafeCreationTimeUtc());
            Assert.Equal(DateTime.MinValue, ((FileInfo)null).SafeLastWriteTimeUtc());
        }

        [Fact]
        public void FileHelperExChecksPathsAndFindsDuplicates()
        {
            Assert.False(FileHelperEx.IsValidWindowsAbsolutePath("relative/file.txt"));
            // A trailing slash on the ancestor is accepted, a sibling that shares the prefix
            // "/a/b" is not a descendant, and a path is not its own ancestor.
            Assert.True(FileHelperEx.IsAncestorPath("/a/b", "/a/b/c"));
            Assert.True(FileHelperEx.IsAncestorPath("/a/b/", "/a/b/c"));
            Assert.False(FileHelperEx.IsAncestorPath("/a/b", "/a/bc"));
            Assert.False(FileHelperEx.IsAncestorPath("/a/b", "/a/b"));

            string one = Path.Combine(folder, "one"), two = Path.Combine(folder, "two"), other = Path.Combine(folder, "other");
            File.WriteAllText(one, "same content");
            File.WriteAllText(two, "same content");
            // "same content" and "same length!" are both 12 characters, so the third file matches
            // the others in size and differs only in its bytes.
            File.WriteAllText(other, "same length!");

            // The second file is passed with a "." segment and a missing file is added. The one
            // expected pair still holds the plain path of "two", keyed by the earlier file, and
            // nothing is reported for the missing one.
            var duplicates = FileHelperEx.FindDuplicates(new[] { one, Path.Combine(folder, ".", "two"), other, Path.Combine(folder, "missing") });

            var pair = Assert.Single(duplicates);
            Assert.Equal(one, pair.Key);
            Assert.Equal(two, pair.Value);
        }

        [Fact]
        public void NamedMultiReaderSingleWriterLetsReadersShareAndKeepsAWriterAlone()
        {
            // A GUID in the name keeps this lock apart from those of other runs.
            using (var guard = new NamedMultiReaderSingleWriter("smm-test-" + Guid.NewGuid().ToString("N"), false))
            {
                guard.EnterReader();
                // A second reader on another thread must get in while this thread still reads;
                // Join returning true shows that it was not blocked.
                var otherReader = new Thread(() => { guard.EnterReader(); guard.LeaveReader(); });
                otherReader.Start();
                Assert.True(otherReader.Join(10000));

                bool writerEntered = false;
                var writer = new Thread(() => { guard.EnterWriter(); writerEntered = true; guard.LeaveWriter(); });
                writer.Start();
                // Join(200) returning false means the writer is still blocked while a reader holds
                // the lock; after LeaveReader it must finish.
                Assert.False(writer.Join(200));
                Assert.False(writerEntered);

                guard.LeaveReader();
                Assert.True(writer.Join(10000));
                Assert.True(writerEntered);

                // With no reader left, this thread can write, and IsCurrentThreadWriter reports
                // it.
                guard.EnterWriter();
                Assert.True(guard.IsCurrentThreadWriter);
                guard.LeaveWriter();
            }
        }

        [Fact]
        public void NamedMultiReaderSingleWritersOnLongNamesThatDifferEarlyDoNotBlockEachOther()
        {
            // Each name is 300 characters long: 99 'a', then 1 or 2, then a 200-character tail, so
            // the two names differ only at the 100th character. A reader on one must not keep a
            // writer on the other out, so the names must stay separate locks.
            string tail = Guid.NewGuid().ToString("N").PadRight(200, 'z');
            using (var one = new NamedMultiReaderSingleWriter(new string('a', 99) + "1" + tail, false))
            using (var other = new NamedMultiReaderSingleWriter(new string('a', 99) + "2" + tail, false))
            {
                one.EnterReader();
                var writer = new Thread(() => { other.EnterWriter(); other.LeaveWriter(); });
                writer.Start();
                Assert.True(writer.Join(10000));
                one.LeaveReader();
            }
        }

        [Fact]
        public void WaitAllHandleWaitsForMoreThan64Handles()
        {
            // 70 handles, more than the 64 that WaitHandle.WaitAll accepts in one call.
            var events = Enumerable.Range(0, 70).Select(i => new ManualResetEvent(false)).ToList();
            var waitAll = new WaitAllHandle();
            events.ForEach(waitAll.Add);
            bool done = false;
            var waiter = new Thread(() => { waitAll.WaitAll(); done = true; });
            waiter.Start();

            // With 69 of the 70 set, the waiter must still be blocked; setting the last one
            // releases it.
            events.Take(69).ToList().ForEach(e => e.Set());
            Assert.False(waiter.Join(200));
            events[69].Set();

            Assert.True(waiter.Join(10000));
            Assert.True(done);

            // Adding an unset handle after a finished wait makes WaitAll block again until that
            // handle is set.
            var added = new ManualResetEvent(false);
            waitAll.Add(added);
            waiter = new Thread(waitAll.WaitAll);
            waiter.Start();
            Assert.False(waiter.Join(200));
            added.Set();
            Assert.True(waiter.Join(10000));
        }

        [Fact]
        public void DelegateProfilersCallEveryDelegateOfTheInvocationList()
        {
            var calls = new List<string>();
            var arguments = new DelegateProfilerArguments { MaxTimeInMilliseconds = 1000 };

            Action<int> one = i => calls.Add("one" + i);
            one += i => calls.Add("two" + i);
            // Each multicast delegate has two targets. The expected list shows both called in
            // order with the arguments given: 7, then 3 and "x", then sender "s".
            new DelegateProfiler<int>(one, 7, arguments).Action();

            Action<int, string> pair = (i, s) => calls.Add(s + i);
            pair += (i, s) => calls.Add(i + s);
            new DelegateProfiler<int, string>(pair, 3, "x", arguments).Action();

            EventHandler<EventArgs> handler = (sender, e) => calls.Add("event:" + sender);
            handler += (sender, e) => calls.Add("again:" + sender);
            new EventProfiler<EventArgs>(handler, arguments).Call("s", EventArgs.Empty);

            Assert.Equal(new[] { "one7", "two7", "x3", "3x", "event:s", "again:s" }, calls);
            // A null delegate is refused at construction.
            Assert.Throws<ArgumentNullException>(() => new DelegateProfiler<int>(null, arguments));
        }

        [Fact]
        public void ProfileSampleAddsItsTicksToTheProfiler()
        {
            var profiler = new ThresholdProfiler("test", 0);
            var sample = new ProfileSample(profiler, "sample");
            long before = profiler.Ticks;
            // Busy-waits until the profiler's Ticks moves, so time has passed before the sample
            // ends.
            while (profiler.Ticks == before)
            {
            }

            // Disposing ends the sample; its Ticks must then be counted into the profiler's total.
            sample.Dispose();

            Assert.True(sample.Ticks > 0);
            Assert.True(profiler.Ticks >= before + sample.Ticks);
        }

        [Fact]
        public void UPnPMediaClassConvertsToMediaKind()
        {
            var converter = new UPnPMediaClassToMediaKindConverter();
            // The object overload accepts the class string too. Subclasses such as imageItem.photo
            // still map to Image, while a container or a value that is not a string gives None.
            Assert.Equal(MediaKind.Image, converter.Convert((object)"object.item.imageItem.photo"));
            Assert.Equal(MediaKind.Video, UPnPMediaClassToMediaKindConverter.Convert("object.item.videoItem"));
            Assert.Equal(MediaKind.Audio, UPnPMediaClassToMediaKindConverter.Convert("object.item.audioItem.musicTrack"));
            Assert.Equal(MediaKind.None, UPnPMediaClassToMediaKindConverter.Convert("object.container"));
            Assert.Equal(MediaKind.None, converter.Convert(42));
        }

        [Fact]
        public void SmmTraceCreatesItsLogFile()
        {
            string logFolder = Path.Combine(DefaultSettings.BaseDirectoryForAppData, "SMMLog");
            // Taken two seconds early, so a log file stamped just before the test still counts.
            DateTime start = DateTime.Now.AddSeconds(-2);

            Assert.Same(SMMTrace.Instance, SMMTrace.Instance);
            // Reads the private static ApplicationExit field of WinForms Application by reflection
            // to see its handlers; getting Instance twice must leave exactly one handler declared
            // by SMMTrace.
            var exit = (EventHandler)typeof(System.Windows.Forms.Application).GetField("ApplicationExit", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Single(exit.GetInvocationList(), handler => handler.Method.DeclaringType == typeof(SMMTrace));

            // The trace must have created or written a .log file in the log folder since start.
            Assert.Contains(new DirectoryInfo(logFolder).GetFiles("*.log"), f => f.CreationTime >= start || f.LastWriteTime >= start);
        }
    }
}
