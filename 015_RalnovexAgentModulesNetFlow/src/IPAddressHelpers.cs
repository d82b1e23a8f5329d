/*
 * Converts an IPv4 address to a 32-bit integer. Other families throw NotSupportedException.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ralnovex.Agent.Modules.NetFlow
{
   public static class IPAddressHelpers
   {
      public static uint AddressFromIPAddress(IPAddress address)
      {
         if (address.AddressFamily != AddressFamily.InterNetwork)
         {
            throw new NotSupportedException("Only IPv4 supported");
         }

         byte[] bytes = address.GetAddressBytes();
         if (bytes.Length != 4)
         {
            throw new NotSupportedException("Only IPv4 supported");
         }

         uint address32 = BitConverter.ToUInt32(bytes, 0);
         return address32;
      }
   }
}
