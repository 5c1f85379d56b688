// Replacement of the VelnoZa REST server (port 9644, any host name, in-memory tables) and of the
// outside services the app calls (CEP, IBGE, Google Maps web APIs, FCM, SMTP, reachability),
// all in one process on loopback. See the README.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
Externos.Configurar(builder);
var app = builder.Build();
Api.Mapear(app);
Externos.Mapear(app);
app.Run();
