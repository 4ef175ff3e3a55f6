using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Selmenex.Commons;
using Selmenex.Commons.Data;
using Selmenex.Commons.Ftp;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message.Client;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// Files shared between two members of one talkgroup, through the gateway and the FTPS server
    /// of the server stand-in.
    /// </summary>
    [Collection("Database")]
    public class FileTests : IDisposable
    {
        private readonly ServerStandIn mStandIn = new ServerStandIn();
        private readonly IEPSession mBob, mAlice;
        /// <summary>
        /// Only alice's incident instance gets a recorder that the tests check; bob's gets a fresh
        /// one that nothing reads.
        /// </summary>
        private readonly IncidentTests.Heard mAliceHears = new IncidentTests.Heard();
        private readonly IIncidentInstance mBobHarbor, mAliceHarbor;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets its own
        /// folder, which Dispose deletes recursively.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "selmenex-files-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 64 * 1024 = 65536 bytes, filled by Random(7), so the content is the same on every run
        /// and the byte-for-byte comparisons have a fixed expectation.
        /// </summary>
        private readonly byte[] mBytes = new byte[64 * 1024];

        public FileTests()
        {
            var bobHears = new RecordingSessionListener();
            var aliceHears = new RecordingSessionListener();
            mBob = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND, bobHears);
            mAlice = mStandIn.SignIn("alice", "alice-pw", Role.COMMAND, aliceHears);
            // The FTP address comes just before the SIP address.
            bobHears.Next<SipAddrReceived>();
            // Waiting on both sessions means each has its FTP address before any test shares or
            // downloads.
            aliceHears.Next<SipAddrReceived>();
            mBobHarbor = mBob.IncidentManager.getIncidentInstance("tg-harbor-ops", new IncidentTests.Heard());
            mAliceHarbor = mAlice.IncidentManager.getIncidentInstance("tg-harbor-ops", mAliceHears);
            Directory.CreateDirectory(mFolder);
            new Random(7).NextBytes(mBytes);
            // The name contains a space, and the uploaded copy is looked up under the same name in
            // bob's FTP folder.
            File.WriteAllBytes(Path.Combine(mFolder, "harbor map.bin"), mBytes);
        }

        public void Dispose()
        {
            mAlice.shutdown();
            mBob.shutdown();
            mStandIn.Dispose();
            Directory.Delete(mFolder, true);
        }

        /// <summary>
        /// Records the progress and the states of one transfer.
        /// </summary>
        class Progress : IFileProgress
        {
            /// <summary>
            /// Both collections are thread-safe because the test thread reads them while transfer
            /// callbacks may still be adding.
            /// </summary>
            public readonly ConcurrentQueue<int> Percents = new ConcurrentQueue<int>();
            public readonly BlockingCollection<IncidentFile.EState> States = new BlockingCollection<IncidentFile.EState>();

            public void onProgress(IncidentFile incidentFile, int percentComplete) { Percents.Enqueue(percentComplete); }
            public void onStateChange(IncidentFile incidentFile) { States.Add(incidentFile.State); }

            /// <summary>
            /// This takes states in arrival order and discards those that don't match. Each take
            /// waits up to 10000 ms, so it fails only after 10 s pass with no new state. Taken
            /// states are gone: after UPLOADING then UPLOAD_COMPLETE it returns true on the second
            /// take, and a later call sees only newer states.
            /// </summary>
            public bool Reached(IncidentFile.EState wanted)
            {
                IncidentFile.EState state;
                while (States.TryTake(out state, 10000)) if (state == wanted) return true;
                return false;
            }
        }

        /// <summary>
        /// Bob shares the file; what Alice hears of it.
        /// </summary>
        private IncidentFile Share(Progress progress)
        {
            // shareFile returns the file at once, and the outcome arrives only through the
            // progress callbacks.
            IncidentFile shared = mBobHarbor.shareFile(Path.Combine(mFolder, "harbor map.bin"), progress);
            Assert.True(progress.Reached(IncidentFile.EState.UPLOAD_COMPLETE));
            Assert.True(mAliceHears.Saw("file " + shared.Identifier));
            // Single throws if alice's list holds the file zero times or more than once.
            return mAliceHarbor.getIncidentFiles().Single(f => f.Identifier == shared.Identifier);
        }

        [Fact]
        public void ASharedFileReachesTheOtherMember()
        {
            // A file that cannot be uploaded is not announced.
            var failed = new Progress();
            // The path does not exist, so this share must fail before anything is announced.
            mBobHarbor.shareFile(Path.Combine(mFolder, "no such map.bin"), failed);
            Assert.True(failed.Reached(IncidentFile.EState.UPLOAD_FAILED));

            var progress = new Progress();
            Share(progress);

            Assert.Equal(100, progress.Percents.Last());
            // Exactly one stored file and one gateway message with a FileShareRequest show that
            // the failed attempt above reached neither.
            Assert.Single(mStandIn.Server.Data.Incident("tg-harbor-ops").Files);
            Assert.Single(mStandIn.Server.Gateway.Received, m => m.Descendants("FileShareRequest").Any());
            // The upload lands under bob's FTP folder with the same name and identical bytes.
            Assert.Equal(mBytes, File.ReadAllBytes(Path.Combine(mStandIn.Server.Ftp.Folder("bob"), "harbor map.bin")));
        }

        [Fact]
        public void ADownloadWritesTheSameBytesAtItsDestination()
        {
            IncidentFile heard = Share(new Progress());
            string destination = Path.Combine(mFolder, "copy.bin");

            var progress = new Progress();
            mAliceHarbor.downloadFile(heard, destination, progress);
            Assert.True(progress.Reached(IncidentFile.EState.DOWNLOAD_COMPLETE));
            Assert.Equal(mBytes, File.ReadAllBytes(destination));
            Assert.Equal(100, progress.Percents.Last());

            // A second download replaces what stands there.
            File.WriteAllText(destination, "old");
            // A new Progress is needed so Reached cannot match the DOWNLOAD_COMPLETE left over
            // from the first download.
            progress = new Progress();
            mAliceHarbor.downloadFile(heard, destination, progress);
            Assert.True(progress.Reached(IncidentFile.EState.DOWNLOAD_COMPLETE));
            Assert.Equal(mBytes, File.ReadAllBytes(destination));
        }

        [Fact]
        public void AnUnsharedFileIsGoneAndCannotBeDownloaded()
        {
            IncidentFile heard = Share(new Progress());

            mBobHarbor.unshareFile(heard);
            Assert.True(mAliceHears.Saw("no file " + heard.Identifier));
            Assert.DoesNotContain(mAliceHarbor.getIncidentFiles(), f => f.Identifier == heard.Identifier);
            // Unsharing also deletes the uploaded copy from bob's FTP folder.
            Assert.False(File.Exists(Path.Combine(mStandIn.Server.Ftp.Folder("bob"), "harbor map.bin")));

            var progress = new Progress();
            // alice still holds the IncidentFile she heard earlier, so this download is attempted
            // and must end in DOWNLOAD_FAILED.
            mAliceHarbor.downloadFile(heard, Path.Combine(mFolder, "copy.bin"), progress);
            Assert.True(progress.Reached(IncidentFile.EState.DOWNLOAD_FAILED));
        }

        [Fact]
        public void ACancelledDownloadEndsWithoutAFile()
        {
            IncidentFile heard = Share(new Progress());
            string destination = Path.Combine(mFolder, "copy.bin");

            var progress = new Progress();
            mAliceHarbor.downloadFile(heard, destination, progress);
            // The cancel is issued right after the download starts, before it can complete.
            mAliceHarbor.cancelDownloadFile(heard);
            Assert.True(progress.Reached(IncidentFile.EState.DOWNLOAD_CANCELED));
            // The wait of twice the server's file preparation time gives any late write a chance
            // to happen, so the checks below would catch a file appearing after the cancel.
            System.Threading.Thread.Sleep(mStandIn.Server.Data.FilePreparation * 2);
            Assert.False(File.Exists(destination));
            // No staged copy may remain in alice's FTP folder.
            Assert.Empty(Directory.GetFiles(mStandIn.Server.Ftp.Folder("alice")));
        }
    }
}
