/*
 * Tests ReflectionUtils against private members declared on a base class: it reads a private field
 * and property, attaches a handler to a private event, reports missing members, types and methods
 * by throwing, and finds a loaded assembly by exact name only.
 */
using System;
using Devart.DbForge.SqlComplete.AddIn;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Xunit;

namespace Tests.SharedAddIn {
   public class ReflectionUtilsTests {
      /// <summary>
      /// Hidden declares only private members, and Derived adds none, so every lookup must search
      /// up to the base type.
      /// </summary>
      class Hidden {
         private int count = 1;
         private string Label { get; set; } = "a";
         private event EventHandler Changed;
         public void RaiseChanged() { Changed?.Invoke(this, EventArgs.Empty); }
      }
      class Derived : Hidden { }

      [Fact]
      public void ReadsNonPublicMembersOfABaseClass() {
         var target = new Derived();
         Assert.Equal(1, target.Get<int>("count"));
         Assert.Equal("a", target.Get<string>("Label"));
      }

      [Fact]
      public void MissingMembersThrow() {
         var target = new Derived();
         // Each kind of missing target throws its own exception type: a member, a method, an
         // event, or an assembly and type.
         Assert.Throws<MissingMemberException>(() => target.Get<int>("nothing"));
         Assert.Throws<MissingMethodException>(() => ReflectionUtils.Invoke<int>(target, "Nothing"));
         Assert.Throws<MissingMemberException>(() => target.AddEventHandler("Nothing", new EventHandler((s, e) => { })));
         Assert.Throws<InvalidOperationException>(() => ReflectionUtils.CreateType("No.Such.Assembly", "No.Such.Type"));
      }

      [Fact]
      public void AddsHandlerToPrivateEventOfABaseClass() {
         var target = new Derived();
         int raised = 0;
         target.AddEventHandler("Changed", new EventHandler((s, e) => raised++));
         // The handler counts as attached only when raising the private event through the public
         // method reaches it.
         target.RaiseChanged();
         Assert.Equal(1, raised);
      }

      [Fact]
      public void FindsALoadedAssemblyByItsWholeNameOnly() {
         string name = typeof(Urn).Assembly.GetName().Name;
         Assert.Equal(name, ReflectionUtils.GetAssembly(name, false).GetName().Name);
         // A partial assembly name does not match, so the lookup returns null.
         Assert.Null(ReflectionUtils.GetAssembly("Management.Sdk.Sfc", false));
      }
   }
}
