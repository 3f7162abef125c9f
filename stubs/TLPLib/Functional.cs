// Stand-in for the maker's functional library: Fn/Act/Tpl, Unit, Option, Either, These, OneOf, Try, LazyVal and F.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System {
  public delegate void Act<in A>(A a);
  public delegate void Act<in A, in B>(A a, B b);
  public delegate R Fn<out R>();
  public delegate R Fn<in A, out R>(A a);
  public delegate R Fn<in A, in B, out R>(A a, B b);
  public delegate R Fn<in A, in B, in C, out R>(A a, B b, C c);
  public record Tpl<P1, P2>(P1 _1, P2 _2) {
    public override string ToString() => $"({_1},{_2})";
  }
  public record Tpl<P1, P2, P3, P4>(P1 _1, P2 _2, P3 _3, P4 _4) {
    public override string ToString() => $"({_1},{_2},{_3},{_4})";
  }
}

public static class TplExts {
  public static R ua<A, B, R>(this Tpl<A, B> t, Fn<A, B, R> f) => f(t._1, t._2);
  public static void ua<A, B>(this Tpl<A, B> t, Act<A, B> f) => f(t._1, t._2);
}

public readonly struct Unit {
  public static readonly Unit instance = new Unit();
}

public readonly struct Option<A> : IEquatable<Option<A>>, IEnumerable<A> {
  public static readonly Option<A> None = new Option<A>();
  readonly A value;
  public readonly bool isSome;
  public Option(A value) { this.value = value; isSome = true; }
  public bool isNone => !isSome;
  public Option<A> none => None;
  public A __unsafeGetValue => value;
  public A get => isSome ? value : throw new InvalidOperationException("Option#get on None");
  public A getOrElse(A a) => isSome ? value : a;
  public A getOrElse(Fn<A> a) => isSome ? value : a();
  public B fold<B>(B ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone;
  public B fold<B>(Fn<B> ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone();
  public void voidFold(Action ifNone, Act<A> ifSome) { if (isSome) ifSome(value); else ifNone(); }
  public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
  public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
  public Option<A> filter(Fn<A, bool> p) => isSome && p(value) ? this : None;
  public bool exists(Fn<A, bool> p) => isSome && p(value);
  public Option<A> tap(Act<A> f) { if (isSome) f(value); return this; }
  public static bool operator true(Option<A> o) => o.isSome;
  public static bool operator false(Option<A> o) => o.isNone;
  public static Option<A> operator |(Option<A> a, Option<A> b) => a.isSome ? a : b;
  public bool Equals(Option<A> o) => isSome == o.isSome && (!isSome || EqualityComparer<A>.Default.Equals(value, o.value));
  public override bool Equals(object o) => o is Option<A> other && Equals(other);
  public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) + 1 : 0;
  public override string ToString() => isSome ? $"Some({value})" : "None";
  public IEnumerator<A> GetEnumerator() { if (isSome) yield return value; }
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class OptionExts {
  public static Option<A> some<A>(this A a) => new Option<A>(a);
  public static Option<A> opt<A>(this A a) where A : class => F.opt(a);
  public static Option<A> opt<A>(this bool condition, Fn<A> f) => condition ? new Option<A>(f()) : Option<A>.None;
  public static Option<A> opt<A>(this bool condition, A a) => condition ? new Option<A>(a) : Option<A>.None;
  public static Option<A> flatten<A>(this Option<Option<A>> o) => o.isSome ? o.get : Option<A>.None;
  public static A getOrNull<A>(this Option<A> o) where A : class => o.isSome ? o.get : null;
  public static void each<A>(this Option<A> o, Act<A> f) { if (o.isSome) f(o.get); }
  public static bool valueOut<A>(this Option<A> o, out A a) {
    a = o.isSome ? o.get : default;
    return o.isSome;
  }
}

public readonly struct Either<A, B> {
  readonly bool isRight;
  readonly A left;
  readonly B right;
  public Either(A a) { left = a; right = default; isRight = false; }
  public Either(B b) { left = default; right = b; isRight = true; }
  public static implicit operator Either<A, B>(A a) => new Either<A, B>(a);
  public static implicit operator Either<A, B>(B b) => new Either<A, B>(b);
  public static Either<A, B> Left(A a) => new Either<A, B>(a);
  public static Either<A, B> Right(B b) => new Either<A, B>(b);
  public Option<A> leftValue => isRight ? Option<A>.None : new Option<A>(left);
  public Option<B> rightValue => isRight ? new Option<B>(right) : Option<B>.None;
  public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isRight ? onRight(right) : onLeft(left);
  public void voidFold(Act<A> onLeft, Act<B> onRight) { if (isRight) onRight(right); else onLeft(left); }
  public override string ToString() => isRight ? $"Right({right})" : $"Left({left})";
}

// Either this, that, or both.
public readonly struct These<A, B> {
  public readonly Option<A> thisValue;
  public readonly Option<B> thatValue;
  public These(A a, B b) { thisValue = new Option<A>(a); thatValue = new Option<B>(b); }
  These(Option<A> a, Option<B> b) { thisValue = a; thatValue = b; }
  public static These<A, B> thiz(A a) => new These<A, B>(new Option<A>(a), Option<B>.None);
}

public readonly struct TheseBuilder<A> {
  readonly A a;
  public TheseBuilder(A a) { this.a = a; }
  public These<A, B> t<B>() => These<A, B>.thiz(a);
}

public static class TheseExts {
  public static TheseBuilder<A> thiz<A>(this A a) => new TheseBuilder<A>(a);
}

public readonly struct OneOf<A, B, C> {
  readonly object value;
  OneOf(object v) { value = v; }
  public static implicit operator OneOf<A, B, C>(A a) => new OneOf<A, B, C>(a);
  public static implicit operator OneOf<A, B, C>(B b) => new OneOf<A, B, C>(b);
  public static implicit operator OneOf<A, B, C>(C c) => new OneOf<A, B, C>(c);
  public override string ToString() => $"{value}";
}

public readonly struct Try<A> {
  readonly A _value;
  readonly Exception _exception;
  public Try(A value) { _value = value; _exception = null; }
  public Try(Exception e) { _value = default; _exception = e; }
  public Option<A> value => _exception == null ? new Option<A>(_value) : Option<A>.None;
  public Option<Exception> exception => _exception == null ? Option<Exception>.None : new Option<Exception>(_exception);
}

public class LazyVal<A> {
  Fn<A> init;
  A value;
  public LazyVal(Fn<A> init) { this.init = init; }
  public A strict { get { if (init != null) { value = init(); init = null; } return value; } }
}

namespace com.tinylabproductions.TLPLib.Functional {
  public class F {
    public static readonly Unit unit = Unit.instance;
    public static readonly IDisposable emptyDisposable = Subscription.empty;
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => Option<A>.None;
    // A destroyed engine object counts as absent, like the engine's `== null`.
    public static Option<A> opt<A>(A a) =>
      a == null || (a is UnityEngine.Object o && !o) ? Option<A>.None : new Option<A>(a);
    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyVal<A>(f);
    public static LazyVal<A> lazyLift<A>(A a) => new LazyVal<A>(() => a);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static Tpl<A, B, C, D> t<A, B, C, D>(A a, B b, C c, D d) => new Tpl<A, B, C, D>(a, b, c, d);
    public static These<A, B> these<A, B>(A a, B b) => new These<A, B>(a, b);
    public static These<A, B> thiz<A, B>(A a) => These<A, B>.thiz(a);
    public static bool and3(bool a, bool b, bool c) => a && b && c;
    public static Try<A> doTry<A>(Fn<A> f) {
      try { return new Try<A>(f()); } catch (Exception e) { return new Try<A>(e); }
    }
    public static Try<Unit> doTry(Action f) {
      try { f(); return new Try<Unit>(Unit.instance); } catch (Exception e) { return new Try<Unit>(e); }
    }
  }
}
public class F : com.tinylabproductions.TLPLib.Functional.F {}
