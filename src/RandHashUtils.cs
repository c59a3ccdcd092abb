/*
 * Produces random 32-byte values, their Keccak hashes and 0x-prefixed hex strings. RandHashPair
 * holds an index, a random value, its hash and the raw bytes.
 */
using System;
using System.Security.Cryptography;
using Nethereum.Util;

public class RandHashUtils
{
    public struct RandHashPair
    {
        //ID
        public int idx;
        public string randomness;
        public string rHash;

        //bytes - not need, but left for debugging
        public byte[] rBytes;
        public byte[] hashBytes;

        public void SetIDX(int _idx)
        {
            idx = _idx;
        }

        public void SetBytes(byte[] _rByte, byte[] _hashByte)
        {
            rBytes = _rByte;
            hashBytes = _hashByte;
        }

    }

    RNGCryptoServiceProvider cryptoRNG;
    Sha3Keccack hasher;

    public RandHashUtils()
    {
        cryptoRNG = new RNGCryptoServiceProvider();
        hasher = new Sha3Keccack();
    }

    public byte[] CreateRandBytes()
    {
        byte[] randomBytes = new byte[32];
        // GetNonZeroBytes means no byte of the result is ever 0.
        cryptoRNG.GetNonZeroBytes(randomBytes);

        return randomBytes;
    }

    public byte[] GetByteHash(byte[] _randomBytes)
    {

        return hasher.CalculateHash(_randomBytes);
    }

    public string GetByteToHexString(byte[] bytes)
    {
        // Hyphens from BitConverter are removed and letters lowercased, e.g. {0xAB, 0x01} gives
        // "0xab01".
        return "0x" + BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
    }

}
