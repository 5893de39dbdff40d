/*
 * Holds application-wide option values in one lazily created instance reached through Inst; the
 * private constructor blocks other instances. LoginTimeout starts at 15 and sets the connection
 * timeout used by ConnectInfo.
 */
namespace SpmEngine {
  public class EnvOptions {
    static EnvOptions self;

    [SavedField("PseudoRight", "Partitioning")]
    public bool PseudoRight;
    [SavedField("QueryTimeout", "ConnectionOptions")]
    public int QueryTimeout;
    [SavedField("LoginTimeout", "ConnectionOptions")]
    public int LoginTimeout = 15;

    private EnvOptions() {}

    public static EnvOptions Inst {
      get {
        if (self == null) {
          self = new EnvOptions();
        }
        return self;
      }
    }
  }
}
