using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Garlatix.Landerex.Service;

namespace PlusUtility.Tests
{
    /// <summary>
    /// After the notify page writes Plus\Notify it tells the service over the Utility pipe; the
    /// page keeps the new values only when the service answers Success. The test plays the service.
    /// </summary>
    public class UtilityNoticeTests
    {
        private const string PipeName = @"Garlatix\SmpService\Utility";

        /// <summary>The answer goes out in two writes, the first of firstPiece bytes, as a byte-mode pipe may deliver it.</summary>
        private static Task<byte[]> Serve(NamedPipeServerStream server, byte result, int firstPiece = 12)
        {
            return Task.Run(() =>
            {
                server.WaitForConnection();
                var request = Read(server, 20);
                var answer = new byte[] { 0x53, 0x4d, 1, 0, 0x0C, result, 0, 0, 0, 0, 0, 0 };
                server.Write(answer, 0, firstPiece);
                server.Flush();
                Thread.Sleep(200);
                server.Write(answer, firstPiece, 12 - firstPiece);
                server.Flush();
                Read(server, 12); // Disconnect
                return request;
            });
        }

        private static byte[] Read(NamedPipeServerStream server, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = server.Read(buffer, read, count - read);
                if (n == 0) throw new InvalidOperationException("pipe closed after " + read + " bytes");
                read += n;
            }
            return buffer;
        }

        [Theory]
        [InlineData(12)]
        [InlineData(5)] // the result byte comes in the second piece
        public async Task PlusSettingChangedNoticeIsSentAndSuccessIsReported(int firstPiece)
        {
            using (var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
            {
                var service = Serve(server, 1, firstPiece);

                Assert.True(new ServicePipeController().NotifyChangePlusSettings());

                Assert.Same(service, await Task.WhenAny(service, Task.Delay(5000)));
                // magic "SM", version 1, NotifyOperation, 8 payload bytes: System, PlusSettingChanged.
                Assert.Equal(new byte[] { 0x53, 0x4d, 1, 0, 0x0C, 0, 0, 0, 8, 0, 0, 0, 1, 6, 0, 0, 0, 0, 0, 0 }, await service);
            }
        }

        [Fact]
        public async Task FailedAnswerOfTheServiceIsReportedAsFalse()
        {
            using (var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
            {
                var service = Serve(server, 0);

                Assert.False(new ServicePipeController().NotifyChangePlusSettings());
                Assert.Same(service, await Task.WhenAny(service, Task.Delay(5000)));
            }
        }
    }
}
