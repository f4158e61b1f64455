// Short examples of the library and plug-in parts, one file each: shared (part 003),
// stt (part 002) and pipe (part 005).
using Examples;

return args.FirstOrDefault() switch
{
    "shared" => SharedExample.Run(args[1..]),
    "stt" => await SttExample.RunAsync(args[1..]),
    "pipe" => await PipeExample.RunAsync(args[1..]),
    _ => Usage(),
};

static int Usage()
{
    Console.Error.WriteLine("usage: shared <size-bytes> <chat-line> <base-m> <extension-m> <bathers-s> [prefix]");
    Console.Error.WriteLine("       stt <language> <seconds> [mic-id]");
    Console.Error.WriteLine("       pipe <request-line>");
    return 1;
}
