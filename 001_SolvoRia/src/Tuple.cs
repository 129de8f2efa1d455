/*
 * Value-like containers. ObjectList wraps a shared list of objects and Pair holds two typed
 * fields; both provide equality, hashing, a brace-wrapped ToString and index-based access through
 * IIndexedList.
 */
using System;
using System.Runtime.CompilerServices;

    public struct ObjectList : IEquatable<ObjectList>, System.Collections.Generic.IEqualityComparer<ObjectList>, IIndexedList {
    public readonly System.Collections.Generic.IList<object> Items;
    public ObjectList(System.Collections.Generic.IList<object> items) {
        this.Items = items; }
    /// <summary>
    /// Stores the given array itself as Items, so later changes to that array show through.
    /// </summary>
    public ObjectList(params object[] items) {
        this.Items = items; }
    public static bool operator ==(ObjectList left, ObjectList right) {
            // Locks both lists, left first. It then requires equal counts and compares each
            // position with the object != operator.
            lock (left.Items)
            lock (right.Items)
{
                var items = left.Items; var items1 = right.Items;
                if (items.Count != items1.Count) return false;
                for (var i = 0; i < items.Count; i++) {
                    if (items[i] != items1[i]) return false;
                }
                return true;
            }
        }

        public static bool operator !=(ObjectList left, ObjectList right) {
            return !(left == right);
        }

        public override bool Equals(object other) => other is ObjectList list && this == list;
        bool IEquatable<ObjectList>.Equals(ObjectList other) => this == other;
        bool System.Collections.Generic.IEqualityComparer<ObjectList>.Equals(ObjectList left, ObjectList right) => !(left != right);
        /// <summary>
        /// XOR of the item hashes, so order does not matter: {1, 2} and {2, 1} hash alike, and an
        /// empty list gives 0.
        /// </summary>
        public override int GetHashCode() {
            var hash = default(int);
            lock (Items) {
                foreach (var o in Items) {
                    hash ^= o.GetHashCode();
                }
                return hash;
            }
        }
        int System.Collections.Generic.IEqualityComparer<ObjectList>.GetHashCode(ObjectList other) => other.GetHashCode();
        /// <summary>
        /// An empty list gives an empty string. Otherwise every item but the last is followed by ",
        /// ", so items 1, 2, 3 give {1, 2, 3}.
        /// </summary>
        public override string ToString() {

    lock (Items) {
            if (this.Items.Count == 0) return string.Empty;
            var sb = new System.Text.StringBuilder("{");
            for (var i = 0; i < this.Items.Count - 1; i++) {
                sb.Append(this.Items[i].ToString());
                sb.Append(", ");
            }
            sb.Append(this.Items[this.Items.Count - 1].ToString());
            sb.Append('}');
            return sb.ToString();
}
        }
        public object GetItem(int index) {
            if (index >= Items.Count) throw new IndexOutOfRangeException();
            return Items[index];
        }
        /// <summary>
        /// Writes through to the wrapped list, so every ObjectList copy sharing that list sees the
        /// change.
        /// </summary>
        public void SetItem(int index, object value) {
            if (index >= Items.Count) throw new IndexOutOfRangeException();
            Items[index] = value;
        }
}

public struct Pair<T0, T1> : IEquatable<Pair<T0, T1>>, System.Collections.Generic.IEqualityComparer<Pair<T0, T1>>, IIndexedList {
    public T0 First;
    public T1 Second;
        public Pair(T0 first, T1 second) {
            this.First = first;
            this.Second = second;
        }

        public static bool operator ==(Pair<T0, T1> left, Pair<T0, T1> right) {
            return left.First.Equals(right.First) && left.Second.Equals(right.Second);
        }

        public static bool operator !=(Pair<T0, T1> left, Pair<T0, T1> right) {
            return !left.First.Equals(right.First) || !left.Second.Equals(right.Second);
        }

        public override bool Equals(object other) => other is Pair<T0, T1> pair && this == pair;
        bool IEquatable<Pair<T0, T1>>.Equals(Pair<T0, T1> other) => this == other;
        bool System.Collections.Generic.IEqualityComparer<Pair<T0, T1>>.Equals(Pair<T0, T1> left, Pair<T0, T1> right) => left.First.Equals(right.First) && left.Second.Equals(right.Second);
        /// <summary>
        /// XOR of both hashes; a pair of equal ints such as (7, 7) hashes to 0.
        /// </summary>
        public override int GetHashCode() {
            return First.GetHashCode() ^ Second.GetHashCode();
        }
        int System.Collections.Generic.IEqualityComparer<Pair<T0, T1>>.GetHashCode(Pair<T0, T1> other) => other.GetHashCode();
        /// <summary>
        /// Doubled braces emit literal ones, so (1, 2) prints as {1, 2}.
        /// </summary>
        public override string ToString() => $"{{{First.ToString()}, {Second.ToString()}}}";
        public object GetItem(int index) {
            switch (index) {
                case 0: return First;
                case 1: return Second;
                default: throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// Casts value to the slot's type, and a value of another type throws InvalidCastException.
        /// Pair is a struct, so this changes only the copy it is called on.
        /// </summary>
        public void SetItem(int index, object value) {
            switch (index) {
                case 0: First = (T0)value; return;
                case 1: Second = (T1)value; return;
                default: throw new IndexOutOfRangeException();
            }
        }
    }
