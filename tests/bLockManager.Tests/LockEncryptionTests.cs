/*
 * Unit tests of LockCommandEncryptor backed by a real CryptoService. Packets from
 * LockCommandPacketFactory are encrypted in place by the install, offline and online schemes. They
 * are then decrypted with the same crypto service and a zero IV to check what was encrypted. The
 * key derivations are checked for determinism and for which inputs change them. Each encryptor
 * method is checked for refusing wrong-length inputs by returning false.
 */
using System.Collections.Generic;
using System.Linq;
using bLockManager.Services;
using GALNEREL.BelviDor.Communication;
using Xunit;

namespace bLockManager.Tests
{
    // 002's packet encryption with the crypto service the app hands it.
    public class LockEncryptionTests
    {
        /// <summary>
        /// Sixteen bytes, 0 to 15; the Configure test also passes it reversed as a second key.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
        private readonly CryptoService crypto = new CryptoService();
        private readonly LockCommandEncryptor encryptor;
        private readonly LockCommandPacketFactory factory = new LockCommandPacketFactory(null, null);

        public LockEncryptionTests()
        {
            encryptor = new LockCommandEncryptor(crypto);
        }

        /// <summary>
        /// Asserts that the derivation succeeds and returns the 16-byte result. Only the week and
        /// the first of the four user bytes vary; the eight-byte and six-byte inputs are zeros, and
        /// the year is fixed at 2026.
        /// </summary>
        private IReadOnlyList<byte> DerivedKey(int week, byte user = 4)
        {
            Assert.True(encryptor.ComputeDerivedOfflineKey(Key, new byte[8], new byte[] { user, 0, 0, 0 }, new byte[6], week, 2026, out var derived));
            return derived;
        }

        [Fact]
        public void InstallEncryptedConfigureDecryptsToItsData()
        {
            var packet = factory.CreateConfigureCommand(new byte[8], Key, Key.Reverse());
            var plain = packet.Data.ToArray();

            // A new packet is unencrypted. Install encryption marks it, keeps Configure as its
            // command, and replaces the data with ciphertext that decrypts under Key and a zero IV
            // back to the plain data. A second install encryption of the same packet is refused.
            Assert.False(encryptor.CheckIfPacketIsEncrypted(packet));
            Assert.True(encryptor.InstallEncryptPacket(packet, Key));

            Assert.True(encryptor.CheckIfPacketIsEncrypted(packet));
            Assert.Equal((byte)LockCommand.Configure, packet.Command);
            Assert.Equal(plain, crypto.Decrypt(Key, new byte[16], packet.Data));
            Assert.False(encryptor.InstallEncryptPacket(packet, Key));
        }

        [Fact]
        public void OfflineEncryptedUnlockCarriesTheCommandInTheBlock()
        {
            var packet = factory.CreateUnlockCommand(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 42);
            // The plain text is the command byte followed by the data, because offline encryption
            // encrypts the command together with the data.
            var plain = new[] { packet.Command }.Concat(packet.Data).ToArray();

            Assert.True(encryptor.OfflineEncryptPacket(packet, DerivedKey(50)));

            // A fresh DerivedKey call gives the same key, so decryption can derive it again. The
            // result is 48 bytes: the plain bytes, then zero padding.
            var decrypted = crypto.Decrypt(DerivedKey(50), new byte[16], new[] { packet.Command }.Concat(packet.Data));
            Assert.Equal((byte)LockCommandFlags.OfflineEncrypted, packet.Flags);
            Assert.Equal(48, decrypted.Count);
            Assert.Equal(plain, decrypted.Take(plain.Length));
            Assert.All(decrypted.Skip(plain.Length), b => Assert.Equal(0, b));
        }

        [Fact]
        public void DerivedKeysDependOnWeekAndUser()
        {
            // The same inputs give the same key; a change of week or of user gives another.
            Assert.Equal(DerivedKey(50), DerivedKey(50));
            Assert.NotEqual(DerivedKey(50), DerivedKey(51));
            Assert.NotEqual(DerivedKey(50), DerivedKey(50, user: 5));
            Assert.Equal(16, DerivedKey(50).Count);
        }

        [Fact]
        public void OnlineSessionKeyAndEncryption()
        {
            var ownNonce = Enumerable.Repeat((byte)1, 16).ToArray();
            var lockNonce = Enumerable.Repeat((byte)2, 16).ToArray();
            Assert.True(encryptor.ComputeOnlineSessionKey(Key, ownNonce, lockNonce, out var sessionKey));
            // Passing the own nonce in place of the lock nonce gives a different key, so the lock
            // nonce enters the result.
            Assert.True(encryptor.ComputeOnlineSessionKey(Key, ownNonce, ownNonce, out var otherKey));
            Assert.NotEqual(sessionKey, otherKey);

            var packet = factory.CreateGetStateCommand();
            // nextIv is the last 16 bytes of the ciphertext, ready for the next packet. The
            // decrypted first byte is the GetState command.
            Assert.True(encryptor.OnlineEncryptPacket(packet, sessionKey, new byte[16], out var nextIv));
            Assert.Equal((byte)LockCommandFlags.OnlineEncrypted, packet.Flags);
            Assert.Equal(packet.Data.Skip(packet.Data.Count() - 16), nextIv);
            Assert.Equal((byte)LockCommand.GetState, crypto.Decrypt(sessionKey, new byte[16], packet.Data)[0]);
        }

        [Fact]
        public void KeysOfTheWrongLengthAreRefused()
        {
            // Wrong lengths are refused by returning false rather than by throwing: a 15-byte key,
            // a 7-byte chip id and a 15-byte lock nonce.
            var shortKey = new byte[15];
            Assert.False(encryptor.InstallEncryptPacket(factory.CreateResetCommand(), shortKey));
            Assert.False(encryptor.OfflineEncryptPacket(factory.CreateResetCommand(), shortKey));
            Assert.False(encryptor.OnlineEncryptPacket(factory.CreateResetCommand(), shortKey, new byte[16], out _));
            Assert.False(encryptor.ComputeDerivedOfflineKey(shortKey, new byte[8], new byte[4], new byte[6], 1, 2026, out _));
            Assert.False(encryptor.ComputeDerivedOfflineKey(Key, new byte[7], new byte[4], new byte[6], 1, 2026, out _));
            Assert.False(encryptor.ComputeOnlineSessionKey(Key, new byte[16], new byte[15], out _));
        }
    }
}
