/*
 * Tests the Renvarel.Wpf collections and RelayCommand. ObservableDictionary and ObservableHashSet
 * are driven through each mutating member, and the full ordered stream of events they raise is
 * compared. The dictionary's side collections, XML output and behaviour when a handler throws are
 * also checked. Record subscribes to both CollectionChanged and PropertyChanged and turns every
 * event into one string, so each fact can assert the exact order. The outward Fire methods and the
 * command's predicate are covered last.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Renvarel.Wpf;
using Renvarel.Wpf.Collections;
using Renvarel.Wpf.Commands;
using Xunit;

namespace Renvarel.Tests
{
    public class WpfTests
    {
        private static List<string> Record(INotifyCollectionChangedExtension source)
        {
            var events = new List<string>();
            // The format is the action, then the items joined by "|", then "@" and
            // NewStartingIndex, or OldStartingIndex if the former is negative. For example, "Add
            // [a, 1] @-1" means the event gave no index. Reset carries no items and prints alone.
            source.CollectionChanged += (s, e) => events.Add(
                e.Action + (e.Action == NotifyCollectionChangedAction.Reset ? "" : " " + string.Join("|", (e.NewItems ?? e.OldItems).Cast<object>()) + " @" + (e.NewStartingIndex >= 0 ? e.NewStartingIndex : e.OldStartingIndex)));
            source.PropertyChanged += (s, e) => events.Add(e.PropertyName);
            return events;
        }

        [Fact]
        public void ObservableDictionaryRaisesEachChangeAndKeepsItsSideCollectionsInStep()
        {
            var d = new ObservableDictionary<string, int>();
            var events = Record(d);

            // A new key through the indexer raises Add. An existing key raises Replace at index 0
            // even when the value is unchanged, so both d["a"] = 2 lines raise events.
            d["a"] = 1;
            d.Add("b", 2);
            d["a"] = 2;
            d["a"] = 2;
            d.Add(new KeyValuePair<string, int>("c", 3));
            Assert.Equal(new[] { 2, 3 }, d.ObservableValues);
            // A duplicate key throws, and removing a pair whose key matches but whose value
            // differs returns false.
            Assert.Throws<System.ArgumentException>(() => d.Add("a", 9));
            Assert.False(d.Remove(new KeyValuePair<string, int>("c", 9)));

            // Removals report a position in the dictionary: b at 1, then c also at 1 once b is
            // gone.
            Assert.True(d.Remove("b"));
            Assert.False(d.Remove("missing"));
            Assert.Equal(new[] { 2, 3 }, d.ObservableValues);
            // The return value is the number of entries removed.
            Assert.Equal(1, d.RemoveAll((int v) => v == 3));
            Assert.Equal(new[] { "a" }, d.ObservableKeys);
            Assert.Equal(new[] { 2 }, d.ObservableValues);
            d.Clear();

            Assert.Empty(d.ObservableKeys);
            Assert.Empty(d.ObservableValues);
            Assert.Equal(new[]
            {
                "Add [a, 1] @-1", "Add [b, 2] @-1", "Replace [a, 2] @0", "Replace [a, 2] @0", "Add [c, 3] @-1",
                "Remove [b, 2] @1", "Remove [c, 3] @1", "Reset"
            }, events.Where(e => !e.StartsWith("Observable")));
            // Each of the 8 collection events comes with two property changes, ObservableKeys and
            // ObservableValues, making 16. The next line shows these come before the collection
            // event.
            Assert.Equal(events.Count(e => !e.StartsWith("Observable")) * 2, events.Count(e => e.StartsWith("Observable")));
            Assert.Equal(new[] { "ObservableKeys", "ObservableValues", "Add [a, 1] @-1" }, events.Take(3));
        }

        [Fact]
        public void ObservableDictionaryCopiesOutWithoutEventsAndWritesXml()
        {
            // The name given to the constructor becomes the XML element name, with the key in a
            // Name attribute. The entries are added before Record subscribes, so they raise
            // nothing.
            var d = new ObservableDictionary<string, int>("Setting") { { "pump", 1 }, { "fan", 2 } };
            var events = Record(d);

            Assert.Equal(2, d.ToList().Count);
            Assert.Empty(events);

            var writer = new StringWriter();
            new XmlSerializer(typeof(ObservableDictionary<string, int>)).Serialize(writer, d);
            // Line breaks and double spaces are stripped, so the indentation of the output does
            // not matter.
            Assert.Contains("<Setting Name=\"pump\">1</Setting><Setting Name=\"fan\">2</Setting>", writer.ToString().Replace("\r", "").Replace("\n", "").Replace("  ", ""));
        }

        [Fact]
        public void ObservableDictionaryLetsAHandlersErrorThroughOnceTheEntryIsRemoved()
        {
            var d = new ObservableDictionary<string, int> { { "pump", 1 } };
            d.CollectionChanged += (s, e) => throw new System.InvalidOperationException("view failed");

            // The handler's exception reaches the caller, but the entry is already gone, so the
            // removal happens before the event is raised.
            Assert.Throws<System.InvalidOperationException>(() => d.Remove("pump"));
            Assert.False(d.ContainsKey("pump"));
        }

        [Fact]
        public void ObservableHashSetRaisesTheItemsEachChangeTakes()
        {
            // The set starts as {1,2,3}. UnionWith {3,4} adds only 4, ExceptWith {1} leaves
            // {2,3,4}, and IntersectWith {2,3} removes 4. SymmetricExceptWith {3,9} then removes 3
            // and adds 9. Operations that change nothing raise nothing, set events carry index -1,
            // and no property names appear.
            var set = new ObservableHashSet<int>(new[] { 1, 2, 3 });
            var events = Record(set);

            Assert.False(set.Add(1));
            Assert.True(set.Add(5));
            Assert.True(set.Remove(5));
            Assert.False(set.Remove(42));
            set.UnionWith(new[] { 3, 4 });
            set.UnionWith(new[] { 3 });
            set.ExceptWith(new[] { 1 });
            set.IntersectWith(new[] { 2, 3 });
            set.SymmetricExceptWith(new[] { 3, 9 });
            Assert.Equal(1, set.RemoveWhere(x => x == 9));
            Assert.Equal(0, set.RemoveWhere(x => x == 9));
            set.Clear();

            Assert.Equal(new[]
            {
                "Add 5 @-1", "Remove 5 @-1", "Add 4 @-1", "Remove 1 @-1", "Remove 4 @-1",
                "Remove 3 @-1", "Add 9 @-1", "Remove 9 @-1", "Reset"
            }, events);
        }

        [Fact]
        public void ChangesRaisedFromOutsideReportWhetherAnyoneListened()
        {
            INotifyCollectionChangedExtension set = new ObservableHashSet<int>();
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            // With no handlers attached, both Fire methods return false. Once Record subscribes
            // they return true and deliver the events in order.
            Assert.False(set.FireCollectionChanged(args));
            Assert.False(set.FirePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count")));

            var events = Record(set);
            Assert.True(set.FireCollectionChanged(args));
            Assert.True(set.FirePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count")));
            Assert.Equal(new[] { "Reset", "Count" }, events);
        }

        [Fact]
        public void RelayCommandExecutesAndFollowsItsPredicate()
        {
            object executed = null;
            // Execute passes its parameter through, and the predicate allows only positive values.
            var command = new RelayCommand(p => executed = p, p => (int)p > 0);

            command.Execute(7);
            Assert.Equal(7, executed);
            Assert.True(command.CanExecute(1));
            Assert.False(command.CanExecute(0));
            // SetCanExecute replaces the predicate. With null, every parameter, including 0, can
            // execute.
            command.SetCanExecute(p => false);
            Assert.False(command.CanExecute(1));
            command.SetCanExecute(null);
            Assert.True(command.CanExecute(0));
        }
    }
}
