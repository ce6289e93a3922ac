/*
 * Tests the request counters kept as State records: creating and reading them, and the day, week
 * and per-destination limits computed from them. The limit tests mix key-1 states with ones for
 * key-2, an upper-case KEY-1 and one dated eight days back, to show which records a count takes
 * in.
 */
using System;
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class StateTests : StoreTest
    {
        // as the message gateway writes states
        private static void WriteState(State state)
        {
            // Indexing straight into the state alias lets a test set Submited and Destination,
            // which CreateState is not given.
            ElsBasics.getClientNonCamel().Index(state, i => i.Index(ElsBasics.StateAliasR));
        }

        [Fact]
        public void CreateGetAndList()
        {
            var state = StateElsFunctions.CreateState("key-1");

            Assert.Equal("key-1", StateElsFunctions.GetState(state.Id).CounterId);
            Assert.Equal(state.Id, Assert.Single(StateElsFunctions.GetStatesForCounterId("key-1")).Id);
            Assert.Equal(state.Id, Assert.Single(StateElsFunctions.GetAllStates()).Id);
        }

        [Fact]
        public void DayLimit()
        {
            StateElsFunctions.CreateState("key-1");
            StateElsFunctions.CreateState("key-1");
            StateElsFunctions.CreateState("key-2");
            StateElsFunctions.CreateState("KEY-1");
            WriteState(new State("key-1") { Submited = DateTime.Now.AddDays(-8) });

            // A limit of -1 is reported as exceeded and a limit of 0 is not.
            Assert.True(StateElsFunctions.CheckOverDayLimit("key-1", -1, out string info));
            Assert.False(StateElsFunctions.CheckOverDayLimit("key-1", 0, out info));
            Assert.False(StateElsFunctions.CheckOverDayLimit("key-1", 3, out info));
            // Today's count is 2: key-2, KEY-1 and the eight-day-old state are left out, so
            // counter ids match case-sensitively.
            Assert.Equal("Account OK. APIKEY Counter for today: 2 Limit: 3", info);
            // Two states against a limit of 2 is already over, so reaching the limit is enough.
            Assert.True(StateElsFunctions.CheckOverDayLimit("key-1", 2, out info));
        }

        [Fact]
        public void WeekLimit()
        {
            StateElsFunctions.CreateState("key-1");
            StateElsFunctions.CreateState("key-1");
            StateElsFunctions.CreateState("KEY-1");
            WriteState(new State("key-1") { Submited = DateTime.Now.AddDays(-8) });

            Assert.True(StateElsFunctions.CheckOverWeekLimit("key-1", -1));
            Assert.False(StateElsFunctions.CheckOverWeekLimit("key-1", 0));
            Assert.False(StateElsFunctions.CheckOverWeekLimit("key-1", 3));
            Assert.True(StateElsFunctions.CheckOverWeekLimit("key-1", 2));
        }

        [Fact]
        public void TargetLimit()
        {
            WriteState(new State("key-1") { Destination = "+491701111111" });
            WriteState(new State("key-2") { Destination = "+491701111111" });
            WriteState(new State("key-1") { Destination = "+491702222222" });
            WriteState(new State("key-1") { Destination = "+491701111111", Submited = DateTime.Now.AddDays(-8) });

            // The count is per destination across counter ids, since key-1 and key-2 both sent to
            // this number; a limit of 3 is not exceeded while 2 is.
            Assert.False(StateElsFunctions.CheckTargetLimit("+491701111111", 3));
            Assert.True(StateElsFunctions.CheckTargetLimit("+491701111111", 2));
        }
    }
}
