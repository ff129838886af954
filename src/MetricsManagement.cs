// Empty: only named by a using directive (PowerUpManager.cs); everything it uses is global.
namespace MetricsManagement { }
