/*
 * Entry point that hands control straight to MicroserviceApp.Run.
 */
using MivoRia.Hawk.Agent.Services.MicroserviceProcess;

namespace MivoRia.Hawk.Agent.Services.CommEng
{
  internal class Program
  {
    static void Main(string[] args)
    {
      MicroserviceApp.Run();
    }
  }
}
