/*
 * Holds algorithm name strings for RSA, ECC and SM2, plus the OK status.
 */
using System;

namespace ZalneLio
{
    class Consts
    {
        internal const String OID_RSA = "RSA";
        internal const String OID_ECC = "ECC";
        internal const String OID_SM2 = "SM2";

        internal const String SOK = "OK";
    }
}
