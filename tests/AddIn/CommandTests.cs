/*
 * Checks that Exec sets handled from the result of CommandExecute, and that an
 * OperationCanceledException thrown there is caught with handled ending true.
 */
using System;
using Devart.DbForge.DataGeneration.SqlServer.AddIn;
using EnvDTE;
using Xunit;

namespace Tests.AddIn {
   public class CommandTests {
      /// <summary>
      /// Throws only for the command name Cancel and passes every other name to the base
      /// implementation unchanged.
      /// </summary>
      class CancellingConnect : Connect {
         protected override bool CommandExecute(string cmdName, vsCommandExecOption executeOption) {
            if (cmdName == "Cancel")
               throw new OperationCanceledException();
            return base.CommandExecute(cmdName, executeOption);
         }
      }

      [Fact]
      public void ExecReportsHandledFromCommandExecuteAndSwallowsCancellation() {
         var connect = new CancellingConnect();
         object varIn = null, varOut = null;
         // handled starts true before each call, so a false result proves Exec overwrote it.
         bool handled = true;
         connect.Exec("Other", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
         Assert.False(handled);
         handled = true;
         connect.Exec("Cancel", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
         Assert.True(handled);
      }
   }
}
