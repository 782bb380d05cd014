/*
 * These tests build the protocol with no port and feed Analysis chunks of text, then check what
 * the Recorder got. None of them sends anything, because sending would reach the missing port.
 */
using System;
using GARBENEX.Configure.Model;
using Xunit;

namespace GARBENEX.Configure.Tests
{
    /// <summary>
    /// Analysis of received chunks, with no port behind the protocol
    /// </summary>
    public class ProtocolTests
    {
        private readonly Recorder _Listener = new Recorder();
        private readonly Config.Protocol.GARBENEX _Config;

        public ProtocolTests()
        {
            _Config = new Config.Protocol.GARBENEX(null, _Listener);
        }

        [Fact]
        public void FramesAreReportedOnceCompleteAndInOrder()
        {
            // No '#' has come yet, so the text stays in _Received and nothing is reported.
            _Config.Analysis("*000000,00");
            Assert.Equal(0, _Listener.Count);
            _Config.Analysis("5,1#");
            Assert.Equal("read 005 *000000,005,1#", _Listener.Next());
            // The loop in Analysis takes both frames from one chunk, in order.
            _Config.Analysis("*000000,018,30#*000000,019,1#");
            Assert.Equal("read 018 *000000,018,30#", _Listener.Next());
            Assert.Equal("read 019 *000000,019,1#", _Listener.Next());
            Assert.Equal(0, _Listener.Count);
        }

        [Fact]
        public void AnswersGiveStatusAndTheTextBeforeThem()
        {
            _Config.Analysis("*000000,003,ERROR#");
            Assert.Equal("write 003 False ", _Listener.Next());
            // Text before the '*' is passed on as data.
            _Config.Analysis("990 written\n*000000,999,OK#");
            Assert.Equal("write 999 True 990 written\n", _Listener.Next());
        }

        [Fact]
        public void AnEmptyCommandIsNotSent()
        {
            // A new Command's content is "", so WriteConfig returns before it touches the missing
            // port. The test passes if nothing throws.
            _Config.WriteConfig(new Command());
        }
    }
}
