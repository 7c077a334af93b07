namespace PtxUtils.XamarinUtils
{
  using System;

  /// <summary>
  /// When annotating a type or a member, it instructs the Xamarin.iOS linker
  /// to not remove the type.
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public class PreserveAttribute : Attribute
  {
    public PreserveAttribute()
    {
    }

    public bool Conditional { get; set; }
  }
}
