/*
 * Keeps materials and shaders in two parallel lists, so the entry at the same index in each list
 * forms one material/shader pair, with count tracking how many pairs are stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatShaderList
{
    public int count;
    public List<Material> mats = new List<Material>();
    public List<Shader> shaders = new List<Shader>();

    public MatShaderList()
    {
    }

    public void Add(Material mat, Shader sha)
    {
        this.count++;
        this.mats.Add(mat);
        this.shaders.Add(sha);
    }

    /// <summary>
    /// Removes from both lists at the same index so the pairs stay aligned.
    /// </summary>
    public void RemoveAt(int num)
    {
        this.count--;
        if (num < this.mats.Count && num < this.shaders.Count)
        {
            this.mats.RemoveAt(num);
            this.shaders.RemoveAt(num);
        }
    }
}
