// Stand-in for the two runtime helpers that scripts compiled from UnityScript call
// (UnityScript.Lang.UnityRuntimeServices and Boo.Lang.Runtime.RuntimeServices): a small working
// replacement, since no package serves them.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityScript.Lang
{
  public static class UnityRuntimeServices
  {
    public static IEnumerator GetEnumerator(object obj)
    {
      if (obj is IList list)
        return new ListEnumerator(list);
      return ((IEnumerable) obj).GetEnumerator();
    }

    /// <summary>Writes the current element back into the list being walked, so a changed value
    /// type is kept.</summary>
    public static void Update(IEnumerator enumerator, object newValue)
    {
      if (enumerator is ListEnumerator listEnumerator)
        listEnumerator.list[listEnumerator.index] = newValue;
    }

    private sealed class ListEnumerator : IEnumerator
    {
      internal readonly IList list;
      internal int index = -1;

      internal ListEnumerator(IList list)
      {
        this.list = list;
      }

      public object Current => this.list[this.index];
      public bool MoveNext() => ++this.index < this.list.Count;
      public void Reset() => this.index = -1;
    }
  }
}

namespace Boo.Lang.Runtime
{
  public static class RuntimeServices
  {
    /// <summary>Converts a value to the type through a conversion operator of either type, or as a
    /// convertible value.</summary>
    public static object Coerce(object value, Type toType)
    {
      if (value == null || toType.IsInstanceOfType(value))
        return value;
      MethodInfo conversion = toType.GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
        .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == toType
          && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
      if (conversion != null)
        return conversion.Invoke(null, new[] { value });
      if (value is IConvertible)
        return Convert.ChangeType(value, toType);
      throw new InvalidCastException("Cannot coerce " + value.GetType() + " to " + toType);
    }
  }
}
