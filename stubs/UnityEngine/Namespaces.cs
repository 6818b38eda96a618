// Stand-ins for two libraries the game imports and never uses: a QR code reader and a zip library.
// An empty namespace exists only in the compilation that holds it, so Game.csproj compiles this file.
namespace zxing.qrcode.detector
{
}

namespace Pathfinding.Ionic.Zip
{
}
