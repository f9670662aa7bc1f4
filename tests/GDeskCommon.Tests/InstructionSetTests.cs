/*
 * Checks how instruction-set names map to classes, and how the printer status models turn status
 * bytes into flags and PrinterStatusCode values. None of these tests opens a device; every case is
 * built from fixed bytes or names.
 */
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using System;
using Xunit;

namespace GDeskCommon.Tests
{
    public class InstructionSetTests
    {
        /// <summary>
        /// Each longer name gets its own class rather than its prefix's class. An unknown name such
        /// as label/epl falls back to POS_ESC, and InstructionSetName still keeps the name that was
        /// passed in.
        /// </summary>
        [Theory]
        [InlineData("label/tsc/gp", typeof(Label_TSC_GP))]
        [InlineData("label/tsc", typeof(Label_TSC))]
        [InlineData("label/zpl", typeof(Label_ZPL))]
        [InlineData("label/pple", typeof(Label_PPLE))]
        [InlineData("pos/esc/ab", typeof(POS_ESC_AB))]
        [InlineData("pos/esc", typeof(POS_ESC))]
        [InlineData("label/epl", typeof(POS_ESC))]
        public void Create_GivesTheClassForItsNameAndPosEscOtherwise(string name, Type expected)
        {
            IInstructionSet set = InstructionSetFactory.Create(name);
            Assert.IsType(expected, set);
            Assert.Equal(name, set.InstructionSetName);
        }

        [Fact]
        public void StatusModels_DecodeTheirBitsAsDocumented()
        {
            PrinterStatusModel status = new PrinterStatusModel(0x08);
            Assert.True(status.IsOffline);
            Assert.False(status.DrawerKickOut || status.WaitingForOnlineRecovery || status.PaperIsBeingFed);

            PrinterOfflineStateModel offline = new PrinterOfflineStateModel(0x0C);
            Assert.True(offline.CoverIsOpen && offline.PaperIsBeingFed);
            Assert.False(offline.PaperEndStop || offline.HasError);

            PrinterErrorStatusModel error = new PrinterErrorStatusModel(0x24);
            Assert.True(error.RecoverableError && error.UnrecoverableError);
            Assert.False(error.AutocutterError || error.AutoRecoverableError);

            PrinterRollPaperSensorStatusModel roll = new PrinterRollPaperSensorStatusModel(0x64);
            Assert.Equal(-1, roll.PaperNearEndSensor);
            Assert.Equal(4, roll.PaperEndSensor);
            Assert.Equal(4, new PrinterRollPaperSensorStatusModel(0x0C).PaperNearEndSensor);
            Assert.Equal(0, new PrinterRollPaperSensorStatusModel(0x0C).PaperEndSensor);

            Assert.Equal(PrinterStatusCode.CoverIsOpen, TSCPrinterStatusModel.GetStatus(0x01));
            Assert.Equal(PrinterStatusCode.CoverIsOpen, TSCPrinterStatusModel.GetStatus(0x40));
            // PPLE decodes a zero byte, the normal state, for its USB check.
            Assert.Equal(PrinterStatusCode.Success, new Label_PPLE("label/pple").CheckForUSB(IntPtr.Zero));
        }

        [Fact]
        public void GetPrinterStatusCode_OfflineWinsAndAnErrorAnswersUnknownError()
        {
            // 0x1A contains the 0x08 bit that makes IsOffline true above, so Offline is expected
            // whatever the offline-state byte holds. 0x12 lacks that bit, so the second byte
            // decides: 0x36 gives CoverIsOpen and 0x52 gives UnknownError.
            Assert.Equal(PrinterStatusCode.Offline, CommonClass.GetPrinterStatusCode(new PrinterStatusModel(0x1A), new PrinterOfflineStateModel(0x36)));
            Assert.Equal(PrinterStatusCode.CoverIsOpen, CommonClass.GetPrinterStatusCode(new PrinterStatusModel(0x12), new PrinterOfflineStateModel(0x36)));
            Assert.Equal(PrinterStatusCode.UnknownError, CommonClass.GetPrinterStatusCode(new PrinterStatusModel(0x12), new PrinterOfflineStateModel(0x52)));
        }
    }
}
