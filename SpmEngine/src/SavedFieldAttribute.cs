namespace SpmEngine {
    using System;

    /// <summary>
    /// Marks an option field that is stored as the setting Name in the section Section.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SavedFieldAttribute : Attribute {
        public readonly string Name;
        public readonly string Section;

        public SavedFieldAttribute(string name, string section) {
            this.Name = name;
            this.Section = section;
        }
    }
}
