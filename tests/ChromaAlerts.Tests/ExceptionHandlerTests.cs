using System;
using ChromaAlerts.APIs;
using Xunit;

namespace ChromaAlerts.Tests
{
    public class ExceptionHandlerTests
    {
        [Fact]
        public void NothingIsReportedWithoutCrashReportSwitch()
        {
            // Guid.Empty means no report was made.
            Assert.Equal(Guid.Empty, ExceptionHandler.Handle(new InvalidOperationException("failed")));
        }
    }
}
