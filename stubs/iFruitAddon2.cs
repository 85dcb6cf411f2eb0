// iFruitAddon2 stand-in: not the in-game phone, only its list of contacts. Host.Call dials a contact
// by name, and the phone whose Contacts hold it raises the contact's Answered in its next Update; a
// name that no phone holds is not answered.
using System.Collections.Generic;

namespace iFruitAddon2
{
    public delegate void ContactAnsweredEvent(iFruitContact contact);

    public enum ContactIcon
    {
        FleecaBank,
        Human,
    }

    public class iFruitContact
    {
        internal readonly string name;

        public iFruitContact(string name)
        {
            this.name = name;
        }

        public int DialTimeout { get; set; }
        public bool Active { get; set; }
        public ContactIcon Icon { get; set; }

        public event ContactAnsweredEvent Answered;

        internal void Answer() => Answered?.Invoke(this);
    }

    public class CustomiFruit
    {
        internal static string dialed;

        public List<iFruitContact> Contacts { get; } = new List<iFruitContact>();

        public void Update()
        {
            iFruitContact contact = Contacts.Find(c => c.Active && c.name == dialed);
            if (contact == null) return;
            dialed = null;
            contact.Answer();
        }

        /// <summary>
        /// The phone is put away; the stand-in has no screen to put away.
        /// </summary>
        public void Close(int delay)
        {
        }
    }
}
