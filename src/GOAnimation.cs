// Empty: only named by a using directive (MCasket.cs); everything it uses is global.
namespace GOAnimation { }
