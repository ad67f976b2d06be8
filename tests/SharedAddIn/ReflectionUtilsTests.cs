using System;
using Devart.DbForge.SqlComplete.AddIn;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Xunit;

namespace Tests.SharedAddIn {
   public class ReflectionUtilsTests {
      class Hidden {
         private int count = 1;
         private string Label { get; set; } = "a";
         private event EventHandler Changed;
         private int Twice(ref int value) { value *= 2; return value; }
         public void RaiseChanged() { Changed?.Invoke(this, EventArgs.Empty); }
      }
      class Derived : Hidden { }

      [Fact]
      public void ReadsAndWritesNonPublicMembersOfABaseClass() {
         var target = new Derived();
         ReflectionUtils.Set(target, "count", 5);
         ReflectionUtils.Set(target, "Label", "b");
         Assert.Equal(5, target.Get<int>("count"));
         Assert.Equal("b", target.Get<string>("Label"));
      }

      [Fact]
      public void InvokesNonPublicMethodWithRefParameter() {
         var args = new object[] { 3 };
         Assert.Equal(6, ReflectionUtils.Invoke<int>(new Derived(), "Twice", args));
         Assert.Equal(6, args[0]);
      }

      [Fact]
      public void MissingMembersThrow() {
         var target = new Derived();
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
         target.RaiseChanged();
         Assert.Equal(1, raised);
      }

      [Fact]
      public void CreatesSmoUrnByNameAndReadsItsType() {
         Assert.NotNull(typeof(Urn).Assembly);
         Type type = ReflectionUtils.CreateType("Microsoft.SqlServer.Management.Sdk.Sfc", "Microsoft.SqlServer.Management.Sdk.Sfc.Urn");
         object urn = ReflectionUtils.CreateInstance(type, "Server[@Name='s']/Database[@Name='d']");
         Assert.Equal("Database", urn.Get<string>("Type"));
      }

      [Fact]
      public void FindsLoadedAssemblyWithAndWithoutCommonPrefix() {
         string name = typeof(Urn).Assembly.GetName().Name;
         Assert.Equal(name, ReflectionUtils.GetAssembly("Management.Sdk.Sfc", true).GetName().Name);
         Assert.Equal(name, ReflectionUtils.GetAssembly(name, false).GetName().Name);
         Assert.Null(ReflectionUtils.GetAssembly("Management.Sdk.Sfc", false));
      }
   }
}
