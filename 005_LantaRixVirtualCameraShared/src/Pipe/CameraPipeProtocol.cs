namespace LantaRix.VirtualCamera.Shared.Pipe;
