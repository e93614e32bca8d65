/*
 * Tests a view model that moves two trains round a circular loop on its own timer, checking
 * positions, screen coordinates, braking of the following train and stopping after a crash. Each
 * test calls Start to hook PropertyChanged and queue snapshots. Next then waits on that queue for
 * a named event. AssertOnLoop checks coordinates against a circle of radius 160 centred at (200,
 * 200), with position read as arc length.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using RALRANO.ViewModel;
using Xunit;

namespace RALRANO.Tests
{
    public class MainViewModelTests
    {
        /// <summary>
        /// Snapshot of every observed property plus the event name, read inside the handler so the
        /// values match the moment of that event.
        /// </summary>
        private sealed record State(string Event, double FirstPosition, double SecondPosition, int FirstLeft, int FirstTop,
            int SecondLeft, int SecondTop, double MinimumDistance, int FirstBreak, int SecondBreak);

        // Right after a tick of the view model's own timer ends, places the trains,
        // then records the view model's state at each event that follows.
        private static BlockingCollection<State> Start(MainViewModel vm, double first, double second)
        {
            var states = new BlockingCollection<State>();
            var placed = false;
            vm.PropertyChanged += (sender, e) =>
            {
                if (placed)
                {
                    states.Add(new State(e.PropertyName, vm.FirstTrainPosition, vm.SecondTrainPosition, vm.FirstTrainLeft, vm.FirstTrainTop,
                        vm.SecondTrainLeft, vm.SecondTrainTop, vm.MinimumDistance, vm.FirstTrainBreak, vm.SecondTrainBreak));
                }
                else if (e.PropertyName == "SecondTrainTop")
                {
                    vm.FirstTrainPosition = first;
                    vm.SecondTrainPosition = second;
                    // Set only after both assignments, so any events those assignments raise
                    // synchronously are not queued.
                    placed = true;
                }
            };
            return states;
        }

        private static State Next(BlockingCollection<State> states, string name)
        {
            State state;
            do
                Assert.True(states.TryTake(out state, TimeSpan.FromSeconds(10)), "no " + name + " event within 10 s");
            while (state.Event != name);
            return state;
        }

        private static void AssertOnLoop(double position, int left, int top)
        {
            // For example, position 0 gives left 360 and top 200; one pixel of rounding is
            // allowed.
            Assert.InRange(left - (200 + 160 * Math.Cos(position / 160)), -1, 1);
            Assert.InRange(top - (200 + 160 * Math.Sin(position / 160)), -1, 1);
        }

        [Fact]
        public void TrainsAdvanceRoundTheLoop()
        {
            var states = Start(new MainViewModel(), 1000, 800);

            var tick = Next(states, "SecondTrainTop");
            var next = Next(states, "SecondTrainTop");

            // Starting at 1000 and advancing 20 to 29 passes the loop length, 2π·160 ≈ 1005, so
            // the position wraps to 15 to 24.
            Assert.InRange(tick.FirstPosition, 1020 - 1005, 1029 - 1005);
            Assert.InRange(next.FirstPosition - tick.FirstPosition, 20, 29);
            // The second train follows: each brake lowers the speed that it kept from the tick before.
            Assert.InRange(tick.SecondPosition - 800 + tick.SecondBreak, 20, 29);
            // The second train's next step is its previous step minus the brake recorded on the
            // next tick.
            Assert.Equal(tick.SecondPosition - 800 - next.SecondBreak, next.SecondPosition - tick.SecondPosition);
            foreach (var state in new[] { tick, next })
            {
                AssertOnLoop(state.FirstPosition, state.FirstLeft, state.FirstTop);
                AssertOnLoop(state.SecondPosition, state.SecondLeft, state.SecondTop);
            }
        }

        [Theory]
        [InlineData(0, 900, 105, false, 5, 8)]
        [InlineData(900, 0, 105, true, 5, 8)]
        [InlineData(0, 300, 300, true, 2, 7)]
        [InlineData(300, 0, 300, false, 2, 7)]
        public void TrainThatFollowsBrakes(double first, double second, double distance, bool firstFollows, int least, int most)
        {
            var tick = Next(Start(new MainViewModel(), first, second), "SecondTrainTop");

            Assert.Equal(distance, tick.MinimumDistance);
            Assert.InRange(firstFollows ? tick.FirstBreak : tick.SecondBreak, least, most);
            Assert.Equal(0, firstFollows ? tick.SecondBreak : tick.FirstBreak);
        }

        [Fact]
        public void TrainsWithin10OfEachOtherCrashAndStop()
        {
            var vm = new MainViewModel();
            var states = Start(vm, 300, 305);

            // A gap of 5 is under 10, so the trains count as crashed.
            Assert.Equal(5, Next(states, "MinimumDistance").MinimumDistance);
            // Leaves time for several timer ticks; the unchanged positions and no completed tick
            // show that the trains stopped.
            Thread.Sleep(500);

            Assert.Equal(300, vm.FirstTrainPosition);
            Assert.Equal(305, vm.SecondTrainPosition);
            Assert.DoesNotContain(states, state => state.Event == "SecondTrainTop");
        }
    }
}
