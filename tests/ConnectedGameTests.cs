using System;
using System.Threading.Tasks;
using Chess;
using ChessFrontEnd.Models;
using ChessFrontEnd.ViewModels;
using Xunit;

namespace ChessFrontEnd.Tests
{
    /// <summary>
    /// The AI and lobby services as the menu page joins them to a GameViewModel, with no server.
    /// </summary>
    public class ConnectedGameTests
    {
        [Fact]
        public void UserCannotMoveTheEnginesSide()
        {
            AIService service = new();
            GameViewModel viewModel = new(service);
            service.GameStarted = true;
            service.ChessBoard = ChessBoard.LoadFromFen("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 0 1");

            viewModel.SelectPieceCommand.Execute("e7");
            viewModel.SelectPieceCommand.Execute("e5");

            Assert.Null(service.ChessBoard["e5"]);
        }

        [Theory]
        [InlineData("CHESS_AI_HUB")]
        [InlineData("CHESS_LOBBY_HUB")]
        public async Task FailedStartGivesTheMenuBack(string setting)
        {
            // Nothing listens on this port of this machine, so the connection is refused.
            Environment.SetEnvironmentVariable(setting, "http://127.0.0.1:9/hub");
            IGameService service = setting == "CHESS_AI_HUB" ? new AIService() : new OnlineService("A", "CreateLobby");
            GameViewModel viewModel = new(service);
            TaskCompletionSource returned = new();
            viewModel.OnMenuReturn += () => returned.TrySetResult();

            service.StartGame(() => { });

            Assert.Same(returned.Task, await Task.WhenAny(returned.Task, Task.Delay(10000)));
        }
    }
}
