/*
 * A string Value stored with UserID, Group, Section and Key strings, with no logic or defaults.
 */
namespace MideRia.Entities
{
    class SettingsTable
    {
        public string UserID { set; get; }
        public string Group { set; get; }
        public string Section { set; get; }
        public string Key { set; get; }
        public string Value { set; get; }
    }
}
