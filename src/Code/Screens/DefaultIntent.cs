/*
 * Singleton screen change intent; the private constructor leaves instance as the only one.
 */
namespace Assets.Code.Screens {
  public class DefaultIntent : IScreenChangeIntent {
    public static readonly DefaultIntent instance = new DefaultIntent();
    private DefaultIntent() {}
    public override string ToString() => "DefaultIntent";
  }
}
