namespace SpmEngine {
  /// <summary>
  /// Ключ объекта базы данных: схема и имя.
  /// </summary>
  public class ObjKey {
    private string _FullNameQuoted;

    /// <summary>
    /// Имя без схемы
    /// </summary>
    public string Name;
    /// <summary>
    /// Схема
    /// </summary>
    public string Schema;

    /// <summary>
    /// Создает ключ объекта
    /// </summary>
    /// <param name="schema">схема объекта</param>
    /// <param name="name">имя объекта</param>
    public ObjKey(string schema, string name) {
      Name = name;
      Schema = schema;
    }


    /// <summary>
    /// Полное имя (с схемой) без кавычек SQL
    /// </summary>
    public string FullName {
      get {
        return string.Format("{0}.{1}", Schema, Name);
      }
    }
    /// <summary>
    /// Полное имя с кавычками SQL
    /// </summary>
    public string FullNameQuoted {
      // Computed once and cached; changing Schema or Name afterwards does not refresh the quoted
      // value.
      get {
        if (_FullNameQuoted == null) {
          _FullNameQuoted = GenOptions.Inst.FormatID(Schema) + "." + GenOptions.Inst.FormatID(Name); 
        }
        return _FullNameQuoted;
      }
    }
  }
}
