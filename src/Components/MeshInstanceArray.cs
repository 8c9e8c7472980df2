/*
 * Lays out copies of one mesh in a row along local z with a MultiMesh, then shifts the
 * MultiMeshInstance child so the row is centred on this node. SetMesh fills as many copies as fit
 * in InstanceWidth and stores that count as MaxInstanceCount. SetInstanceCount relays the current
 * mesh with a new count and expects a mesh to be set whenever the count is positive. _Ready must
 * run first, since both methods use the MultiMesh it creates.
 */
using System;
using Godot;

public class MeshInstanceArray : Spatial
{
    [Export]
    private float spacing = 0.03f;
    [Export]
    private float InstanceWidth = 1;

    public int InstanceCount => multiMesh.InstanceCount;
    public int MaxInstanceCount { get; private set; }

    private MultiMesh multiMesh;
    private MultiMeshInstance multiMeshInstance;

    public override void _Ready()
    {
        multiMesh = new MultiMesh();
        multiMesh.TransformFormat = MultiMesh.TransformFormatEnum.Transform3d;
        multiMeshInstance = GetNode<MultiMeshInstance>("MultiMeshInstance");
    }

    public void SetInstanceCount(int count)
    {
        if (count < 0) return;

        multiMesh.InstanceCount = count;
        multiMesh.VisibleInstanceCount = count;
        if (count <= 0) return;

        ArrangeInstance(GetMeshWidth(multiMesh.Mesh), count);
        CenterMesh();
    }

    public void SetMesh(Mesh mesh)
    {
        if (mesh == null)
        {
            multiMesh.Mesh = null;
            return;
        }

        var meshWidth = GetMeshWidth(mesh);
        MaxInstanceCount = GetMaxInstanceCount(meshWidth);
        multiMesh.InstanceCount = MaxInstanceCount;
        multiMesh.VisibleInstanceCount = MaxInstanceCount;
        multiMesh.Mesh = mesh;
        multiMeshInstance.Multimesh = multiMesh;

        ArrangeInstance(meshWidth, MaxInstanceCount);
        CenterMesh();
    }

    private void ArrangeInstance(float meshWidth, int instanceCount)
    {
        var offset = meshWidth / 2;
        var margin = meshWidth + spacing;
        // Every copy reuses the basis of instance 0, so only the z position differs between
        // copies.
        var basis = multiMesh.GetInstanceTransform(0).basis;
        for (var i = 0; i < instanceCount; i++)
        {
            // Positions are copy centres. With width 0.1 and spacing 0.03, copy 2 sits at 2*0.13 +
            // 0.05 = 0.31.
            var distance = i * margin + offset;
            multiMesh.SetInstanceTransform(i,
                new Transform(basis, new Vector3(0, 0, distance)));
        }
    }

    private void CenterMesh()
    {
        // The AABB spans all copies, so moving the instance back by half its depth centres the row
        // on this node.
        var totalWidth = multiMesh.GetAabb().Size.z;
        var offset = multiMeshInstance.Translation;
        multiMeshInstance.Translation = new Vector3(
            offset.x, offset.y, -(totalWidth / 2));
    }

    private float GetMeshWidth(Mesh mesh)
    {
        return mesh.GetAabb().Size.z;
    }

    private int GetMaxInstanceCount(float meshWidth)
    {
        // For example, InstanceWidth 1 and mesh width 0.2 give 1/0.23 ≈ 4.35, which is floored to
        // 4 copies.
        return Mathf.FloorToInt(InstanceWidth / (meshWidth + spacing));
    }
}
