/*
 * Checks how AcquireJobTask.ParseExitCode reads an exit code from the client. Zero adds no
 * warning. Failure codes throw InvalidOperationException with their description in the message. A
 * code's high 16 bits add a warning, while its low 16 bits still decide whether the call throws.
 */
using System;
using System.Collections.Generic;
using Acquire.Library.Automation;
using Xunit;

namespace Acquire.Tests.Automation
{
    public class ParseExitCodeTests
    {
        [Fact]
        public void SuccessAddsNothing()
        {
            var warnings = new List<string>();
            AcquireJobTask.ParseExitCode(0, 1, warnings, new List<string>());
            Assert.Empty(warnings);
        }

        [Theory]
        [InlineData(-1, "Failed to initialise")]
        [InlineData(5, "Failed to load the specified task.")]
        public void FailureCodesThrowWithTheirDescription(int exitCode, string description)
        {
            var error = Assert.Throws<InvalidOperationException>(() => AcquireJobTask.ParseExitCode(exitCode, 1, new List<string>(), new List<string>()));
            Assert.Contains(description, error.Message);
        }

        [Fact]
        public void HighHalfIsAWarningAndLowHalfStillFails()
        {
            var warnings = new List<string>();
            // The high half, 7, gives the mail warning. The low half, 0, is success, so nothing
            // throws.
            AcquireJobTask.ParseExitCode(0x00070000, 1, warnings, new List<string>());
            Assert.Contains("Failed to send mail.", Assert.Single(warnings));

            warnings.Clear();
            // The low half, 6, throws, yet warnings still holds one entry, so the high half's
            // warning is added before the low half is judged.
            var error = Assert.Throws<InvalidOperationException>(() => AcquireJobTask.ParseExitCode(0x00070006, 1, warnings, new List<string>()));
            Assert.Contains("Task error.", error.Message);
            Assert.Single(warnings);
        }
    }
}
