// Stand-in for the maker's data library: PrefVal (reactive values kept in PlayerPrefs) and serialized readers/writers.
using System;
using System.Globalization;
using UnityEngine;

public interface ISerializedRW<A> {
  byte[] serialize(A a);
  // None when the bytes do not hold a valid value.
  Option<A> deserialize(byte[] bytes);
}

public static class SerializedRW {
  // One flag byte (0 = None, 1 = Some) followed by the value's bytes.
  public static ISerializedRW<Option<A>> opt<A>(ISerializedRW<A> rw) => new OptRW<A>(rw);

  class OptRW<A> : ISerializedRW<Option<A>> {
    readonly ISerializedRW<A> rw;
    public OptRW(ISerializedRW<A> rw) { this.rw = rw; }
    public byte[] serialize(Option<A> a) {
      if (a.isNone) return new byte[] { 0 };
      var inner = rw.serialize(a.get);
      var res = new byte[inner.Length + 1];
      res[0] = 1;
      inner.CopyTo(res, 1);
      return res;
    }
    public Option<Option<A>> deserialize(byte[] bytes) {
      if (bytes.Length == 0) return Option<Option<A>>.None;
      if (bytes[0] == 0) return Option<A>.None.some();
      return rw.deserialize(bytes[1..]).map(a => a.some());
    }
  }
}

// A reactive value read from PlayerPrefs under its key and written back on every change. A key
// that is not stored yet gets the default written at once.
public class PrefVal<A> : RxRef<A> {
  readonly string key;
  readonly Action<string, A> write;

  public PrefVal(string key, A defaultValue, Fn<string, A> read, Action<string, A> write) :
    base(PlayerPrefs.HasKey(key) ? read(key) : defaultValue) {
    this.key = key;
    this.write = write;
    if (!PlayerPrefs.HasKey(key)) persist(defaultValue);
  }

  void persist(A a) => write(key, a);

  public override A value {
    get => current;
    set { if (!Equals(current, value)) persist(value); set(value); }
  }

  // Flushes PlayerPrefs to storage.
  public void save() => PlayerPrefs.Save();

  public override string ToString() => $"PrefVal({key}: {current})";
}

public class PrefValStorage {
  public PrefVal<int> integer(string key, int defaultValue = 0) =>
    new PrefVal<int>(key, defaultValue, k => PlayerPrefs.GetInt(k), PlayerPrefs.SetInt);

  public PrefVal<uint> uinteger(string key, uint defaultValue) =>
    new PrefVal<uint>(key, defaultValue, k => unchecked((uint)PlayerPrefs.GetInt(k)), (k, v) => PlayerPrefs.SetInt(k, unchecked((int)v)));

  public PrefVal<float> flt(string key, float defaultValue) =>
    new PrefVal<float>(key, defaultValue, k => PlayerPrefs.GetFloat(k), PlayerPrefs.SetFloat);

  public PrefVal<bool> boolean(string key, bool defaultValue = false) =>
    new PrefVal<bool>(key, defaultValue, k => PlayerPrefs.GetInt(k) != 0, (k, v) => PlayerPrefs.SetInt(k, v ? 1 : 0));

  public PrefVal<string> str(string key, string defaultValue) =>
    new PrefVal<string>(key, defaultValue, k => PlayerPrefs.GetString(k), PlayerPrefs.SetString);

  public PrefVal<DateTime> dateTime(string key, DateTime defaultValue) => custom(
    key, defaultValue, d => d.Ticks.ToString(CultureInfo.InvariantCulture),
    s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var t) ? new DateTime(t).some() : Option<DateTime>.None
  );

  // Stored as a string; a stored string that does not deserialize reads as the default.
  public PrefVal<A> custom<A>(string key, A defaultValue, Fn<A, string> serialize, Fn<string, Option<A>> deserialize) =>
    new PrefVal<A>(key, defaultValue, k => deserialize(PlayerPrefs.GetString(k)).getOrElse(defaultValue), (k, v) => PlayerPrefs.SetString(k, serialize(v)));

  // Stored as the base64 of the serialized bytes.
  public PrefVal<A> custom<A>(string key, A defaultValue, ISerializedRW<A> rw) => custom(
    key, defaultValue, a => Convert.ToBase64String(rw.serialize(a)),
    s => { try { return rw.deserialize(Convert.FromBase64String(s)); } catch (FormatException) { return Option<A>.None; } }
  );

  public PrefVal<Option<A>> opt<A>(string key, Option<A> defaultValue, ISerializedRW<A> rw) =>
    custom(key, defaultValue, SerializedRW.opt(rw));
}

public static class PrefVal {
  public static readonly PrefValStorage player = new PrefValStorage();
}
