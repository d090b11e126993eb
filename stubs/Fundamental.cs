// Stand-in for the Veltelio PostProcessor's optfile object model: the generic framework types (namespace Fundamental).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Veltelio.Postprocessor.Dom.Fundamental
{
    public static class domFactory<T> where T : new()
    {
        private static readonly T s_instance = new T();

        public static T Instance { get { return s_instance; } }
    }

    public class domGuid
    {
        private readonly Guid m_value = Guid.NewGuid();

        public static domGuid Create() { return new domGuid(); }

        public override string ToString() { return m_value.ToString("N"); }
    }

    public interface IChild { }

    public class domIdentified<T>
    {
        public domIdentified(string a_id, string a_name)
        {
            Id = a_id;
            Name = a_name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>Elements kept in insertion order and found by id.</summary>
    public class domMapList<T> where T : domIdentified<IChild>
    {
        protected readonly List<T> m_items = new List<T>();
        private readonly Dictionary<string, T> m_byId = new Dictionary<string, T>();

        public T this[string a_id] { get { return m_byId[a_id]; } }

        public bool ContainsKey(string a_id) { return m_byId.ContainsKey(a_id); }

        public virtual T Add(T a_item)
        {
            m_byId.Add(a_item.Id, a_item);
            m_items.Add(a_item);
            return a_item;
        }

        public List<T> Find(Predicate<T> a_match) { return m_items.FindAll(a_match); }

        public ICollection<T> Values { get { return m_items; } }
    }

    /// <summary>Elements found by id and by name.</summary>
    public class domMapListOfNamed<T> : domMapList<T> where T : domIdentified<IChild>
    {
        private readonly Dictionary<string, T> m_byName = new Dictionary<string, T>();

        public IDictionary<string, T> ByName { get { return m_byName; } }

        public override T Add(T a_item)
        {
            m_byName.Add(a_item.Name, a_item);
            return base.Add(a_item);
        }

        public bool ContainsName(string a_name) { return m_byName.ContainsKey(a_name); }

        public string CorrectUserName(string a_name)
        {
            string name = a_name;
            for (int i = 1; m_byName.ContainsKey(name); i++)
                name = a_name + i;
            return name;
        }
    }

    /// <summary>Read-only view of several lists one after another.</summary>
    public class domListMerger<T> : ReadOnlyCollection<T>
    {
        public domListMerger(IEnumerable<IList<T>> a_lists) : base(a_lists.SelectMany(a_list => a_list).ToList()) { }
    }

    public enum eContext { Translation }

    public enum eAction { TranslationFormat }

    public class domNotification
    {
        public domNotification(eContext a_context, eAction a_action, string a_message) { Message = a_context + "/" + a_action + ": " + a_message; }

        public string Message { get; private set; }
    }

    public static class domNotifier
    {
        public static domNotification CreateNotification(eContext a_context, eAction a_action, string a_message)
        {
            return new domNotification(a_context, a_action, a_message);
        }
    }

    public class domNotificationManager
    {
        private readonly List<domNotification> m_notifications = new List<domNotification>();

        public void Notify(domNotification a_notification) { m_notifications.Add(a_notification); }
    }

    // targets of using-aliases only
    public class Vector { }
    public class Matrix { }
    public class Transformation { }
}
