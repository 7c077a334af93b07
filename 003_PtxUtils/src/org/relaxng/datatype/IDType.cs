using System;
using System.Xml.Serialization;

namespace org.relaxng.datatype {
  /// <summary>
  /// Serialized under the name RngIDType, so renaming the enum leaves XML output unchanged.
  /// </summary>
  [Serializable, XmlType("RngIDType")] // used internally by Tenuto DOM Loader
  public enum IDType{
    ID_TYPE_NULL,
    ID_TYPE_ID,
    ID_TYPE_IDREF,
    ID_TYPE_IDREFS
  }
}
