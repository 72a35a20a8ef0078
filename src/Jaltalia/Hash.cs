/*
 * Declares a class whose only member is an empty constructor.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace Jaltalia
{
    public class Hash
    {
        public Hash()
        {

        }
    }
}
