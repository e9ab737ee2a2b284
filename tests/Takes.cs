using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Google.Protobuf;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using UnityEngine;
using Xunit;

// Test helper for recording and playback: takes made of frames of a person walking along x, written
// as the recording files the program reads (one FrameMessage in JSON per line, or length-prefixed binary).
public static class Takes
{
    // A person standing at `at` in a T-pose, facing +z, with the 25 body keypoints (as OBDALIO.Filters.Joints).
    public static SkeletonReply Reply(string id, double time, Vector3 at)
    {
        var p = new Vector3[25];
        p[0] = new Vector3(0, 1.65f, 0.08f);
        p[1] = new Vector3(0, 1.5f, 0);
        p[8] = new Vector3(0, 0.95f, 0);
        p[15] = new Vector3(0.03f, 1.7f, 0.07f);
        p[16] = new Vector3(-0.03f, 1.7f, 0.07f);
        p[17] = new Vector3(0.07f, 1.67f, 0);
        p[18] = new Vector3(-0.07f, 1.67f, 0);
        foreach (var (side, shoulder, elbow, wrist) in new[] { (1, 2, 3, 4), (-1, 5, 6, 7) })
        {
            p[shoulder] = new Vector3(side * 0.18f, 1.45f, 0);
            p[elbow] = new Vector3(side * 0.46f, 1.45f, 0);
            p[wrist] = new Vector3(side * 0.72f, 1.45f, 0);
        }
        foreach (var (side, hip, knee, ankle, bigToe, smallToe, heel) in new[] { (1, 9, 10, 11, 22, 23, 24), (-1, 12, 13, 14, 19, 20, 21) })
        {
            p[hip] = new Vector3(side * 0.09f, 0.9f, 0);
            p[knee] = new Vector3(side * 0.09f, 0.5f, 0);
            p[ankle] = new Vector3(side * 0.09f, 0.08f, 0);
            p[bigToe] = new Vector3(side * 0.06f, 0.02f, 0.16f);
            p[smallToe] = new Vector3(side * 0.12f, 0.02f, 0.14f);
            p[heel] = new Vector3(side * 0.09f, 0.02f, -0.05f);
        }
        var reply = new SkeletonReply { Id = id, CaptureTime = time };
        reply.Positions.AddRange(p.Select(v => (v + at).ToCore()));
        reply.Confidences.AddRange(p.Select(v => 1f));
        return reply;
    }

    // `count` frames at `rate` per second from capture time `start`: person "1" walks 1 m/s along x; with
    // `torch`, tracked item "T1" (a Torch) is carried 1 m above the walker's path.
    public static List<FrameMessage> Walk(int count, double rate = 30, double start = 1000, string entityId = "", string entityName = "", bool torch = false)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            var time = start + i / rate;
            var reply = Reply("1", time, new Vector3((float)(i / rate), 0, 0));
            reply.EntityId = entityId;
            reply.EntityDisplayName = entityName;
            var frame = new FrameMessage { CaptureTime = time, SkeletonFrame = { reply } };
            if (torch)
            {
                var item = new TrackedObject { Id = "T1", Name = "Torch", Position = new Vector3((float)(i / rate), 1, 0).ToCore(), Rotation = new OBDALIO.Core.Quaternion { W = 1 } };
                frame.ObjectDetectionFrame.Add(new ObjectDetectionReply { CaptureTime = time, Items = { item } });
            }
            return frame;
        }).ToList();
    }

    public static string Write(IEnumerable<FrameMessage> frames, string extension = ".obdalio")
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("take").FullName, "take" + extension);
        using var file = File.Create(path);
        if (extension == ".gr51")
        {
            foreach (var frame in frames)
            {
                frame.WriteDelimitedTo(file);
            }
        }
        else
        {
            using var writer = new StreamWriter(file);
            foreach (var frame in frames)
            {
                writer.WriteLine(JsonFormatter.Default.Format(frame));
            }
        }
        return path;
    }

    public static void NoErrors()
    {
        string[] errors;
        lock (World.Errors) errors = World.Errors.ToArray();
        Assert.Equal(new string[0], errors);
    }
}
