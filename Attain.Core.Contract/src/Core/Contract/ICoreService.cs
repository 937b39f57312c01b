namespace Attain.Core.Contract {
  // marker of the core services: CoreServices collects every export of this contract
  // (ServiceExport(typeof(IXService), typeof(ICoreService))) and hands them out by their interface
  public interface ICoreService {
  }
}
