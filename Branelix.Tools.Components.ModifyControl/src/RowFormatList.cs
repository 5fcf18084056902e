/*
 * Keeps ARowFormat entries in an ArrayList and adds a typed indexer, ToArray and Add. The object
 * Add accepts only instances of ARowFormat subclasses and returns -1 for anything else. The
 * collection constructor throws if any non-null item is not such a subclass, after the base
 * constructor has already copied the items.
 */
namespace Branelix.Tools.Components.ModifyControl {
  using System;
  using System.Collections;

  /// <summary>
  /// Summary description for RowFormatList.
  /// </summary>
  public class RowFormatList : ArrayList {
    public RowFormatList() {
    }
    public RowFormatList(ICollection c) : base(c) {
      IEnumerator iter = c.GetEnumerator();
      bool result = true;
      while (iter.MoveNext()) {
        if (iter.Current != null)
          if (!iter.Current.GetType().IsSubclassOf(typeof(ARowFormat))) {
            result = false;
            break;
          }
      }
      if (!result) {
        throw new Exception("Error!");
      }
    }
    public ARowFormat this[int i] {
      get {
        return (ARowFormat)base[i];
      }
      set {
        base[i] = value;
      }
    }
    public ARowFormat[] ToArray() {
      // Throws if an element cannot be stored as an ARowFormat.
      return (ARowFormat[])base.ToArray(typeof(ARowFormat));
    }

    public int Add(ARowFormat newRow) {
      return base.Add(newRow);
    }

    public override int Add(object newRow) {
      if (newRow.GetType().IsSubclassOf(typeof(ARowFormat)))
        return base.Add(newRow);
      else
        return -1;
    }
  }
}
