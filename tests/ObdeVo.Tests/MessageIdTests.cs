using VelbeMex;
using Xunit;

namespace ObdeVo.Tests
{
    public class MessageIdTests
    {
        /// <summary>
        /// A second start sends 32 (WM_UISHOW) or 31 (WM_UIALREADYSHOW), and the Reset button sends
        /// NIT_RESET_SERVICE; OnCopyData must receive them as these cases.
        /// </summary>
        [Fact]
        public void MessagesToOwnWindowArriveAsTheCasesOnCopyDataHandles()
        {
            Assert.Equal(32, ValroBexUtils.COPY_SPEAKER);
            Assert.Equal(31, ValroBexUtils.COPY_RESTORE);
            Assert.Equal(CommandID.NIT_RESET_SERVICE, ValroBexUtils.COPY_BTN_RESET);
        }
    }
}
