/*
 * Checks which part DemoPartsManager runs for a given row, and that it calls Init and End once at
 * each switch. RecordingPart writes every call into a list shared by both parts, so the order
 * across parts can be compared with one expected list.
 */
using System.Collections.Generic;
using Archimedes;
using Socrates;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class DemoPartsManagerTest
    {
        /// <summary>
        /// Each entry holds the part's name and the call, with dt and then time for Run, as in
        /// "A.Run 0.5 2".
        /// </summary>
        private class RecordingPart : IDemoPart
        {
            private readonly string _name;
            private readonly List<string> _calls;

            public RecordingPart(string name, List<string> calls)
            {
                _name = name;
                _calls = calls;
            }

            public void Init()
            {
                _calls.Add(_name + ".Init");
            }

            public void Run(IWindow window, double dt, double time)
            {
                _calls.Add(_name + ".Run " + dt + " " + time);
            }

            public void End()
            {
                _calls.Add(_name + ".End");
            }
        }

        [Fact]
        public void RunsThePartWhoseStartRowWasPassedLastAndSwitchesOnce()
        {
            var calls = new List<string>();
            var manager = new DemoPartsManager();
            // Parts are pushed with the later start row first, yet A, at row 8, runs first below,
            // so the order of pushing does not decide the order of running.
            manager.PushPart(64, new RecordingPart("B", calls));
            manager.PushPart(8, new RecordingPart("A", calls));

            // Run clears the window, so it runs on the GL thread.
            Gl.Run(() => manager.Run(null, 4, 1, 0.5));
            // Row 4 is before every start row, so no part is started or run.
            Assert.Empty(calls);

            Gl.Run(() =>
            {
                manager.Run(null, 8, 2, 0.5);
                manager.Run(null, 63.9, 3, 0.5);
                manager.Run(null, 64, 4, 0.25);
                manager.Run(null, 100, 5, 0.25);
            });

            // The manager is given row, time and dt, in that order, and the part receives dt and
            // then time, so Run(null, 8, 2, 0.5) becomes "A.Run 0.5 2". Row 63.9 still runs A; at
            // row 64 A ends before B starts, and row 100 runs B with no second switch.
            Assert.Equal(new[] { "A.Init", "A.Run 0.5 2", "A.Run 0.5 3", "A.End", "B.Init", "B.Run 0.25 4", "B.Run 0.25 5" }, calls);
        }
    }
}
