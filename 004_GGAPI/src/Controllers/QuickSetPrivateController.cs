/*
 * Reserves the /loadouts route under the QuickSet resource filter and defines no actions.
 */
using GG.API.Filters;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("/loadouts")]
[QuickSetResourceFilter]
public class QuickSetPrivateController : ControllerBase
{
}
