/*
 * Takes text as char-array slices (start, len); IsValid and CheckValid judge input fed so far.
 */
namespace org.relaxng.datatype {
  public interface DatatypeStreamingValidator {
    void AddCharacters(char[] buf, int start, int len);
    bool IsValid();
    void CheckValid();
  }
}
