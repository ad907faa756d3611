/*
 * Tags each color with its ANSI escape sequence through a StringValue attribute, for coloring
 * console text.
 */
using GG.Models.Attributes;

namespace GG.Models.Logger;

public enum ConsoleColors
{
  [StringValue("\u001b[32m")] Green,
  [StringValue("\u001b[33m")] Yellow,
  [StringValue("\u001b[34m")] Blue,
  [StringValue("\u001b[35m")] Magenta,
  [StringValue("\u001b[36m")] Cyan,
  [StringValue("\u001b[31m")] Red,
  [StringValue("\u001b[0m")] Reset //reset the color
}
