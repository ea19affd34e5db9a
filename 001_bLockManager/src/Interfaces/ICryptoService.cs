/*
 * Declares byte-level cryptography operations: encryption and decryption with a key and IV, key
 * derivation from one input or a chain of inputs, random or scrambled bytes, and obtaining the
 * next IV from encrypted data.
 */
using System.Collections.Generic;

namespace bLockManager.Interfaces
{
    public interface ICryptoService
    {
        IReadOnlyList<byte> Encrypt(IEnumerable<byte> data, IEnumerable<byte> key, IEnumerable<byte> iv);
        IReadOnlyList<byte> Decrypt(IEnumerable<byte> data, IEnumerable<byte> key, IEnumerable<byte> iv);
        IReadOnlyList<byte> DeriveKey(IEnumerable<byte> key, IEnumerable<byte> iv, IEnumerable<byte> data);
        /// <summary>
        /// The params array lets callers pass any number of inputs after the primary key and IV.
        /// </summary>
        IReadOnlyList<byte> DeriveKeyChain(IEnumerable<byte> primaryKey, IEnumerable<byte> iv, params IEnumerable<byte>[] data);
        IReadOnlyList<byte> GetRandomBytes(int length);
        IReadOnlyList<byte> ScrambleBytes(IEnumerable<byte> data);
        IEnumerable<byte> GetNextIv(IEnumerable<byte> encryptedData);
    }
}
