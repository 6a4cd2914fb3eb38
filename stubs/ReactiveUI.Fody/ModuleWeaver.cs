// Stand-in for ReactiveUI.Fody (not served here): a Fody weaver that makes the setter of each [Reactive]
// auto-property call ReactiveUI's RaiseAndSetIfChanged, so that ReactiveUI sees the property change.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
  public override bool ShouldCleanReference => false;

  public override IEnumerable<string> GetAssembliesForScanning()
  {
    yield return "ReactiveUI";
  }

  public override void Execute()
  {
    var raiseAndSetIfChanged = ModuleDefinition.ImportReference(
      FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
    // Only [Reactive] properties are woven here; ReactiveUI.Fody also rewrites
    // [ObservableAsProperty] properties.
    foreach (var type in ModuleDefinition.GetTypes())
    foreach (var property in type.Properties.Where(
               p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
    {
      var call = new GenericInstanceMethod(raiseAndSetIfChanged);
      call.GenericArguments.Add(type);
      call.GenericArguments.Add(property.PropertyType);
      var setter = property.SetMethod.Body;
      setter.Instructions.Clear();
      var il = setter.GetILProcessor();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldflda, type.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField"));
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Ldstr, property.Name);
      il.Emit(OpCodes.Call, call);
      il.Emit(OpCodes.Pop);
      il.Emit(OpCodes.Ret);
    }
  }
}
