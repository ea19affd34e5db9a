using System.Collections.Generic;

namespace GALNEREL.BelviDor.Services
{
    /// <summary>
    /// Defines members for a crypto service.
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>
        /// Encrypts the given data.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        /// <param name="data">
        /// The plain data.
        /// </param>
        /// <returns>
        /// The data encrypted.
        /// </returns>
        IReadOnlyList<byte> Encrypt(IEnumerable<byte> key, IEnumerable<byte> iv, IEnumerable<byte> data);
        /// <summary>
        /// Encrypts the given data.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        /// <param name="data">
        /// The plain data.
        /// </param>
        /// <param name="nextIv">
        /// The next initialization vector.
        /// </param>
        /// <returns>
        /// The data encrypted.
        /// </returns>
        IReadOnlyList<byte> Encrypt(IEnumerable<byte> key, IEnumerable<byte> iv, IEnumerable<byte> data, out IEnumerable<byte> nextIv);
        /// <summary>
        /// Decrypts the given data.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        /// <param name="data">
        /// The encrypted data.
        /// </param>
        /// <returns>
        /// The data decrypted.
        /// </returns>
        IReadOnlyList<byte> Decrypt(IEnumerable<byte> key, IEnumerable<byte> iv, IEnumerable<byte> data);
        /// <summary>
        /// Derives a key.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The derived key.
        /// </returns>
        IReadOnlyList<byte> DeriveKey(IEnumerable<byte> key, IEnumerable<byte> iv, IEnumerable<byte> data);
        /// <summary>
        /// Derives a key chain.
        /// </summary>
        /// <param name="primaryKey">
        /// The primary key.
        /// </param>
        /// <param name="iv">
        /// The initialization vector.
        /// </param>
        /// <param name="data">
        /// Additional key data.
        /// </param>
        /// <returns>
        /// The derived key chain.
        /// </returns>
        IReadOnlyList<byte> DeriveKeyChain(IEnumerable<byte> primaryKey, IEnumerable<byte> iv, params IEnumerable<byte>[] data);
        /// <summary>
        /// Gets random bytes.
        /// </summary>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The random bytes.
        /// </returns>
        IReadOnlyList<byte> GetRandomBytes(int length);
        /// <summary>
        /// Scrambles the given data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The scrambled data.
        /// </returns>
        IReadOnlyList<byte> ScrambleBytes(IEnumerable<byte> data);
    }
}
