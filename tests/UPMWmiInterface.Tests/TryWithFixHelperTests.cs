/*
 * Checks how Do alternates attempts and fixes. A fix returning true allows another attempt, a fix
 * returning false makes Do return false, and when the fixes are used up the last attempt's
 * exception escapes.
 */
using System.IO;
using Xunit;

namespace Obrotro.UPM.Wmi.Tests
{
    public class TryWithFixHelperTests
    {
        [Fact]
        public void Do_ActionFixedAfterOneFailure_ReturnsTrueAfterTwoRuns()
        {
            int runs = 0;

            Assert.True(TryWithFixHelper.Do(() => { if (++runs == 1) throw new IOException(); }, ex => true, 1));
            Assert.Equal(2, runs);
        }

        [Fact]
        public void Do_LastFixFails_ReturnsFalse()
        {
            int fixes = 0;

            // Fix 1 returns true and fix 2 returns false, so Do stops after the second fix.
            Assert.False(TryWithFixHelper.Do(() => throw new IOException(), ex => ++fixes < 2, 2));
            Assert.Equal(2, fixes);
        }

        [Fact]
        public void Do_AttemptAfterLastFixFails_ThrowsItsException()
        {
            int runs = 0;

            // Two fixes allow three runs, and the message shows that the third run's exception is
            // the one thrown.
            IOException thrown = Assert.Throws<IOException>(() => TryWithFixHelper.Do(() => { runs++; throw new IOException("try " + runs); }, ex => true, 2));
            Assert.Equal("try 3", thrown.Message);
        }
    }
}
