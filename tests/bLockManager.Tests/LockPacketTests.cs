/*
 * Unit tests of LockResponseDataParser and LockCommandPacketFactory, with no crypto involved.
 * Responses are parsed from byte arrays into state and nonce results. Commands are checked for
 * their command byte, data layout and flags. Responses of the wrong length give null, while
 * factory arguments of the wrong length throw ArgumentException.
 */
using System;
using System.Linq;
using GALNEREL.BelviDor.Communication;
using Xunit;

namespace bLockManager.Tests
{
    // The rules of 002 that the lock jobs rest on and that need no crypto service.
    public class LockPacketTests
    {
        private readonly LockResponseDataParser parser = new LockResponseDataParser();
        private readonly LockCommandPacketFactory factory = new LockCommandPacketFactory(null, null);

        [Fact]
        public void GetStateResponseGivesFlagsAndChipId()
        {
            // The first byte holds the state flags asserted below, and the next eight bytes are
            // the chip id. The tenth byte, 99, is not part of the chip id.
            var state = parser.ParseGetStateCommandResponse(new byte[] { 0b1010_0011, 1, 2, 3, 4, 5, 6, 7, 8, 99 });

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, state.ChipId);
            Assert.True(state.IsOpen);
            Assert.True(state.CanOpen);
            Assert.False(state.WasOpen);
            Assert.False(state.InstallKeyIsSet);
            Assert.True(state.HardwareKeyIsSet);
            Assert.False(state.OnlineKeyIsSet);
            Assert.True(state.OfflineKeyIsSet);
        }

        [Fact]
        public void NonceResponsesTakeTheEncryptedNonce()
        {
            // Of the 17 bytes 1 to 17, both nonce parsers keep the first 16.
            var data = Enumerable.Range(1, 17).Select(i => (byte)i).ToArray();

            Assert.Equal(data.Take(16), parser.ParseRequestNonceCommandResponse(data).EncryptedNonce);
            Assert.Equal(data.Take(16), parser.ParseVerifyNonceCommandResponse(data).EncryptedNonce);
        }

        [Fact]
        public void ResponsesOfTheWrongLengthAreRefused()
        {
            // Eight bytes cannot hold both the flags byte and an eight-byte chip id. That case,
            // null input and 15-byte nonce responses all give null rather than an exception.
            Assert.Null(parser.ParseGetStateCommandResponse(new byte[8]));
            Assert.Null(parser.ParseGetStateCommandResponse(null));
            Assert.Null(parser.ParseRequestNonceCommandResponse(new byte[15]));
            Assert.Null(parser.ParseVerifyNonceCommandResponse(new byte[15]));
        }

        [Fact]
        public void CommandsWithoutKeyAreFramed()
        {
            // GetState carries no data and Reset carries eight zero bytes; none of the three sets
            // a flag.
            IReadOnlyLockCommandPacket getState = factory.CreateGetStateCommand();
            IReadOnlyLockCommandPacket nonce = factory.CreateRequestNonceCommand();
            IReadOnlyLockCommandPacket reset = factory.CreateResetCommand();

            Assert.Equal((byte)LockCommand.GetState, getState.Command);
            Assert.Null(getState.Data);
            Assert.Equal((byte)LockCommand.RequestNonce, nonce.Command);
            Assert.Equal((byte)LockCommand.Reset, reset.Command);
            Assert.Equal(new byte[8], reset.Data);
            Assert.All(new[] { getState, nonce, reset }, p => Assert.Equal(0, p.Flags));
        }

        [Fact]
        public void UnlockAndOfflineParametersAreLaidOutInOrder()
        {
            var chipId = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // The data is 36 bytes. It starts with the last argument, 0x0A0B, as four
            // little-endian bytes, then the chip id, then 16 bytes that are zero when the third
            // argument is null. It ends with 0x0102030405060708 in little-endian order, so 08 down
            // to 01.
            var unlock = factory.CreateUnlockCommand(chipId, 0x0102030405060708, null, 0x0A0B).Data.ToArray();

            Assert.Equal((byte)LockCommand.Unlock, factory.CreateUnlockCommand(chipId, 0).Command);
            Assert.Equal(new byte[] { 0x0B, 0x0A, 0, 0 }, unlock.Take(4));
            Assert.Equal(chipId, unlock.Skip(4).Take(8));
            Assert.Equal(new byte[16], unlock.Skip(12).Take(16));
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, unlock.Skip(28));

            // Eight, four and six bytes laid end to end make 18, and the second argument starts at
            // offset 8.
            var offline = factory.CreateSetOfflineParametersCommand(new byte[8], new byte[] { 9, 9, 9, 9 }, new byte[6]);
            Assert.Equal(18, offline.Data.Count());
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, offline.Data.Skip(8).Take(4));
        }

        [Fact]
        public void ArgumentsOfTheWrongLengthAreRefused()
        {
            // Each argument of a wrong length throws ArgumentException: a 7-byte chip id, a
            // 15-byte third argument, a 3-byte block and a 15-byte key.
            Assert.Throws<ArgumentException>(() => factory.CreateUnlockCommand(new byte[7], 0));
            Assert.Throws<ArgumentException>(() => factory.CreateUnlockCommand(new byte[8], 0, new byte[15]));
            Assert.Throws<ArgumentException>(() => factory.CreateSetOfflineParametersCommand(new byte[8], new byte[3], new byte[6]));
            Assert.Throws<ArgumentException>(() => factory.CreateConfigureCommand(new byte[8], new byte[16], new byte[15]));
        }
    }
}
