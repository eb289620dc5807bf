/*
 * Talks to a separate bridge process over a duplex net.tcp channel and forwards writer calls to
 * it. Constructing a BridgeClient runs Init, which creates the shared callback object and then the
 * service proxy. On first use it starts the process, unpacking it from resources if needed, and
 * opens the channel, retrying after a kill and restart. Later, it pings the existing proxy and
 * reconnects if that fails. Proxy, callback and lock are static, so all instances share one
 * connection. Public methods turn exceptions into Status.Error, except CreateMP4Writer, which lets
 * them through.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ServiceModel;
using BridgeCommon;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Video
{
    class BridgeClient
    {
        /// <summary>
        /// Set only by CreateChannel and cleared whenever a connect or ping fails; a null value is
        /// what makes StartConnection build a new channel.
        /// </summary>
        static IBridgeService bridgeService;
        static CallbackClient callbackClient;
        static int instance;
        /// <summary>
        /// Serializes connection setup and reconnects done by InitService.
        /// </summary>
        static object sync = new object();

        public BridgeClient()
        {
            Init();
            // Raised only after Init returns; if Init throws, construction fails and the count
            // stays unchanged.
            Interlocked.Increment(ref instance);
        }

        private static void Init()
        {
            InitCallbackClient();
            InitService();
        }

        private static void InitCallbackClient()
        {
            if (callbackClient == null)
            {
                callbackClient = new CallbackClient();
            }
        }

        private static void InitService()
        {
            if (bridgeService == null)
            {
                lock (sync)
                {
                    StartConnection();
                }
            }
            else
            {
                lock (sync)
                {
                    // An existing proxy may point at a process that has exited. StartProcess
                    // relaunches it when none with that name is running, and Ping then tests the
                    // channel. Any failure drops the proxy and rebuilds it.
                    try
                    {
                        StartProcess();
                        bridgeService.Ping();
                    }
                    catch (Exception)
                    {
                        bridgeService = null;
                        StartConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if a proxy exists. Otherwise it makes sure the process runs and tries one
        /// channel. If that fails, it kills the process, restarts it and retries up to 100 times,
        /// 10 ms apart, before throwing.
        /// </summary>
        private static void StartConnection()
        {
            if (bridgeService == null)
            {
                try
                {
                    StartProcess();

                    if (!CreateChannel())
                    {
                        KillProcess();
                        StartProcess();

                        for (int i = 0; i < 100; i++)
                        {
                            try
                            {
                                if (CreateChannel()) return;
                                Thread.Sleep(10);
                            }
                            catch 
                            {
                                Thread.Sleep(10);
                            }
                        }

                        throw new Exception("Connection failed to BridgeService");
                    }
                }
                catch
                {
                    throw new Exception("Connection failed to BridgeService");
                }
            }
        }

        private static void KillProcess()
        {
            // Matches by process name, so it kills every process with that name, not just one
            // started here.
            Process[] bridge = Process.GetProcessesByName("Bridge_x64_x86");
            foreach (var process in bridge)
            {
                process.Kill();
            }
        }

        private static void StartProcess()
        {
            Process[] bridge = Process.GetProcessesByName("Bridge_x64_x86");
            // Returns at once if any process with that name is running, so a second copy is not
            // started.
            if (bridge.Length != 0) return;

            // The executable must be unpacked before its path is checked.
            ResourceManager.UnpackX86Resources();
            string bridgePath = Path.Combine(ResourceManager.GetX86ResourcePath(), "Bridge_x64_x86.exe");

            if (!File.Exists(bridgePath))
            {
                throw new Exception("Cannot start Bridge_x64_x86.exe. Path: " + bridgePath);
            }

            Process.Start(new ProcessStartInfo()
                {
                    FileName = bridgePath,
                    UseShellExecute = false,
                });

            // Polls up to 100 times, 10 ms apart (about one second), for the process to appear. It
            // returns without error even if it never does, leaving CreateChannel to fail.
            for (int i = 0; i < 100; i++)
            {
                bridge = Process.GetProcessesByName("Bridge_x64_x86");
                if (bridge.Length != 0) break;
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Builds a new duplex proxy to the fixed localhost endpoint, with buffer and array limits
        /// at Int32.MaxValue so large byte arrays fit in one message, then confirms it with Ping.
        /// On any exception it clears bridgeService and returns false, so a kept proxy has answered
        /// at least once.
        /// </summary>
        private static bool CreateChannel()
        {
            try
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                binding.MaxBufferPoolSize = Int32.MaxValue;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                binding.MaxConnections = 100;

                // Needs callbackClient to exist already, which Init ensures by calling
                // InitCallbackClient before InitService.
                ChannelFactory<IBridgeService> channelFactory =
                    new DuplexChannelFactory<IBridgeService>(callbackClient, binding,
                    new EndpointAddress("net.tcp://localhost:33571"));

                bridgeService = channelFactory.CreateChannel();
                bridgeService.Ping();
            }
            catch
            {
                bridgeService = null;
                return false;
            }

            return true;
        }

        public string CreateMP4Writer()
        {
            // Exceptions here, including a null proxy, are not caught and reach the caller.
            return bridgeService.CreateMP4Writer();
        }

        public BridgeCommon.Status CreateFile(string mp4WriterId, string path)
        {
            try
            {
                return bridgeService.CreateFile(mp4WriterId, path);
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status InitA(string mp4WriterId, AudioInfo audioInfo)
        {
            try
            {
                return bridgeService.InitA(mp4WriterId, ConvertAudioInfoToAudioInfoB(audioInfo));
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status InitV(string mp4WriterId, VideoInfo videoInfo)
        {
            try
            {
                return bridgeService.InitV(mp4WriterId, ConvertVidInfoToVidInfoB(videoInfo));
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status InitAV(string mp4WriterId, AudioInfo audioInfo, VideoInfo videoInfo)
        {
            try
            {
                return bridgeService.InitAV(mp4WriterId, ConvertAudioInfoToAudioInfoB(audioInfo), ConvertVidInfoToVidInfoB(videoInfo));
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status WriteAudioData(string mp4WriterId, byte[] data, long seq)
        {
            try
            {
                bridgeService.WriteAudioData(mp4WriterId, data, seq);
                // Ok means only that the request-reply call returned without an exception.
                return BridgeCommon.Status.Ok;
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status WriteVideoData(string mp4WriterId, byte[] data, long seq)
        {
            try
            {
                bridgeService.WriteVideoData(mp4WriterId, data, seq);
                return BridgeCommon.Status.Ok;
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        public BridgeCommon.Status DisposeMP4Writer(string mp4WriterId)
        {
            try
            {
                // The operation is one-way, so Ok means the message was sent, not that the service
                // disposed the writer.
                bridgeService.DisposeMP4Writer(mp4WriterId);
                return BridgeCommon.Status.Ok;
            }
            catch
            {
                return BridgeCommon.Status.Error;
            }
        }

        /// <summary>
        /// Field-by-field copy; a null videoInfo throws inside the caller's try block, which then
        /// returns Status.Error.
        /// </summary>
        private BridgeCommon.VideoInfoB ConvertVidInfoToVidInfoB(VideoInfo videoInfo)
        {
            return new BridgeCommon.VideoInfoB
            {
                FrameRate = videoInfo.FrameRate,
                Heigth = videoInfo.Heigth,
                Width = videoInfo.Width
            };
        }

        private BridgeCommon.AudioInfoB ConvertAudioInfoToAudioInfoB(AudioInfo audioInfo)
        {
            return new BridgeCommon.AudioInfoB
            {
                BitsPerSample = audioInfo.BitsPerSample,
                Channels = audioInfo.Channels,
                SampleRate = audioInfo.SampleRate
            };
        }
    }
}
