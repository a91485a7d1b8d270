// Stand-in for the game's server: serves the lobby hub and the AI hub that src/ talks to.
// Start it with: dotnet run --project stubs/ChessServer --urls http://127.0.0.1:5000
using ChessServer;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();

var app = builder.Build();
app.MapHub<LobbyHub>("/lobbyhub");
app.MapHub<AIHub>("/aihub");
app.Run();
