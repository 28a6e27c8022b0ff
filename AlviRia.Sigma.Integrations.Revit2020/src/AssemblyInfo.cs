using System;
using System.Runtime.InteropServices;

[assembly: Guid("94FE4A06-4D3E-4F80-8177-0CB216AE04D3")]
