/*
 * A UTC clock with a shared default instance; UtcNow is virtual so a subclass can supply fixed
 * times.
 */
using System;

namespace Ralnovex.Agent.Modules.NetFlow
{
   public class DateTimeFactory
   {
      private static readonly DateTimeFactory instance = new DateTimeFactory();
      public static DateTimeFactory Instance => DateTimeFactory.instance;

      public virtual DateTime UtcNow => DateTime.UtcNow;
   }
}
