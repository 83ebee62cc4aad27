/*
 * Records model draws in one phase and plays them back in a later phase. The Draw* entry points do
 * not render anything. They go through RecordModel, which copies the current mWorld, mAlpha,
 * mColor and DeferredRender.mDrawState into a ModelRenderInfo and queues it with
 * DeferredRender.AddModelObject. Later, DrawModelRenderInfo moves a queued entry into the
 * render-side fields mWorldRender, mAlphaRender and mColorRender and calls DrawModelDataDef, which
 * picks effect techniques and parameters for the normal, shadow or shadow-map pass and issues the
 * draw calls, while procedural meshes go through DrawProceduralModel. Keeping the recording fields
 * apart from the render fields lets scene code keep changing mWorld while queued entries are drawn
 * with the values they were recorded with. The last helpers create, start and advance
 * AnimationPlayer instances for skinned models.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using GameModel;

namespace WindowsGame1
{
    public partial class ArtManager
    {
        /// <summary>
        /// Draws one model definition for one pass. It reads mWorldRender, mAlphaRender and
        /// mColorRender rather than taking them as arguments, so a caller must set them first, as
        /// DrawModelRenderInfo does. It returns early, drawing nothing, for procedural definitions
        /// after their objects are drawn, for models outside the view, for models that still have
        /// to be loaded, and for blended definitions.
        /// </summary>
        public void DrawModelDataDef(ArtManager.ModelDefinitions modelDef, float blendValue, RenderPass passType, bool renderFur, bool character, bool forceGlow, AnimationPlayer anim)
        {
            // mDrawGlowMask remembers which depth-stencil state is bound, so the device state
            // changes only when glow differs from the previous draw. Glowing draws, either from
            // the definition or from forceGlow, write through mStencilStateWrite and all others
            // use mStencilState.
            if (mDrawGlowMask != (modelDef.mGlow || forceGlow))
            {
                if (modelDef.mGlow || forceGlow)
                {
                    mGame.GraphicsDevice.DepthStencilState = mGame.mStencilStateWrite;
                }
                else
                {
                    mGame.GraphicsDevice.DepthStencilState = mGame.mStencilState;
                }
                mDrawGlowMask = (modelDef.mGlow || forceGlow);
            }

            // Procedural definitions skip the visibility test, the loading step and the culling
            // setup below. The cached glow flag is passed on to each generated object.
            if (modelDef.mModelDrawType == ModelDrawType.Procedural)
            {
                foreach (CustomGenerateObject obj in modelDef.mProceduralList)
                {
                    DrawProceduralModel(obj, passType, mDrawGlowMask, renderFur);
                }
                return;
            }

            // The test uses the render-side matrices. IsVisible reports an unloaded model as
            // visible, so such a model falls through to the loading branch below.
            if ((modelDef.mVisibilityCheck && !IsVisible(modelDef, mWorldRender * mView * mProjection)))
            {
                return;
            }
            
            // During gameplay the load is not done here. The definition is handed to MainGame
            // through static fields and the draw is skipped for this frame. Only one request can
            // be pending, so while mLoadArtAsset is set, other unloaded models are simply skipped
            // and asked for again on a later draw. In other game states the content is loaded at
            // once.
            if (modelDef.mModel == null)
            {
                if (mGame.mGameState == MainGame.GameState.Game)
                {
                    if (!MainGame.mLoadArtAsset)
                    {
                        MainGame.sGame = mGame;
                        MainGame.mArtAssetModelDef = modelDef;
                        MainGame.mLoadArtAsset = true;
                    }
                    return;
                }
                else
                {
                    // A definition with a blend partner loads both CustomModels and builds a
                    // blended vertex list and index list from them. mModel is not assigned in this
                    // case, and the static branch later returns for such definitions.
                    if (modelDef.mModelNameBlend != null)
                    {
                        modelDef.mCustomModel = mContent.Load<CustomModel>(modelDef.mModelName);
                        CustomModel modelB = mContent.Load<CustomModel>(modelDef.mModelNameBlend);
                        modelDef.mBlendedVertexList = CreateBlendedMesh(modelDef.mCustomModel, modelB, modelDef.mModelName,
                            modelDef.mModelNameBlend, out modelDef.mBlendedIndexList);
                    }
                    else
                    {
                        modelDef.mModel = LoadModelContent(modelDef.mModelName);
                    }
                }
            }
            // lightPos stays at the origin when mShadowPlayerIdx is -1, which means no shadow
            // light is selected.
            Vector3 lightPos = Vector3.Zero;
            if (mRender.mShadowPlayerIdx != -1)
                lightPos = LightManager.GetLight(mRender.mShadowPlayerIdx).Position;

            if (modelDef.mModelDrawType == ModelDrawType.Skinned)
            {
                Model m = modelDef.mModel;
                if (passType == RenderPass.RENDERPASS_NORMAL || passType == RenderPass.RENDERPASS_SHADOW )
                {
                    // meshId counts meshes in the order they are drawn, independent of any
                    // reversal, and is used below to find the face mesh, which is the second mesh
                    // drawn.
                    int meshId = 0;
                    for (int i = 0; i < m.Meshes.Count; i++)
                    {
                        ModelMesh mesh = m.Meshes[i];

                        // These four models draw their meshes back to front. For example, with
                        // three meshes the loop index 0, 1, 2 picks meshes 2, 1, 0.
                        if ((modelDef.mModelEnum == ModelName.CharacterAnimFlat ||
                        modelDef.mModelEnum == ModelName.CritterAnimModelB ||
                        modelDef.mModelEnum == ModelName.CritterAnimModelC ||
                        modelDef.mModelEnum == ModelName.CritterAnimModelA ))
                        {
                            mesh = m.Meshes[m.Meshes.Count - 1 - i];
                        }
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            Effect effect = meshPart.Effect;
                            if (passType == RenderPass.RENDERPASS_SHADOW)
                            {
                                effect.CurrentTechnique = effect.Techniques["NormalMappingShadow"];
                            }
                            else
                            {
                                effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                            }
                            // For the two ear models, playerID is 1 for the idle rotation model
                            // and 0 for the wiggle model. The second mesh drawn gets a face
                            // texture: face ID 0 picks the caution face or the smile face
                            // depending on mPlayerFaceCaution, ID 1 picks the blink face, and any
                            // other ID leaves the texture as it is. The other meshes of player 1
                            // get the second player's texture. Because the value is stored on the
                            // effect, it stays set until it is set again.
                            if (modelDef.mModelEnum == ModelName.CharacterAnimIdleEarRotation ||//hacky workaround to special case face mesh
                                modelDef.mModelEnum == ModelName.CharacterAnimEarWiggle)
                            {
                                int playerID = 0;
                                if (modelDef.mModelEnum == ModelName.CharacterAnimIdleEarRotation)
                                    playerID = 1;
                                if (meshId == 1)
                                {
                                    switch (mGame.mPlayerFaceID[playerID])
                                    {
                                        case 0:
                                            if (mGame.mPlayerFaceCaution[playerID])
                                            {
                                                effect.Parameters["Texture"].SetValue(mGame.mCharacterFaceCaution);
                                            }
                                            else
                                            {
                                                effect.Parameters["Texture"].SetValue(mGame.mCharacterFaceSmile);
                                            }
                                            break;
                                        case 1:
                                            effect.Parameters["Texture"].SetValue(mGame.mCharacterFaceBlink);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    if (playerID == 1)
                                    {
                                        effect.Parameters["Texture"].SetValue(mGame.mCharacterP2Texture);
                                    }
                                }
                            }
                            // Every part of a skinned model takes its bone palette from anim, so
                            // anim must not be null on this path.
                            effect.Parameters["Bones"].SetValue(anim.GetSkinTransforms());
                            // The definition's directional colour is scaled by mFEShadowColor. The
                            // ambient colour is passed through unscaled.
                            effect.Parameters["LightColor"].SetValue(modelDef.mLightDef.mDirectionalColor * mFEShadowColor);
                            effect.Parameters["AmbientLightColor"].SetValue(modelDef.mLightDef.mAmbientColor);                            
                            effect.Parameters["Shininess"].SetValue(modelDef.mLightDef.mSpecularShininess);
                            effect.Parameters["SpecularPower"].SetValue(modelDef.mLightDef.mSpecularPower);

                            // The counts, intensities, positions and colours of the per-pixel
                            // lights and the per-vertex lights come from DeferredRender's static
                            // arrays, so all models drawn in the same frame share the same light
                            // set.
                            effect.Parameters["NumLights"].SetValue(DeferredRender.mNumLights);
                            effect.Parameters["LightIntensityValues"].SetValue(DeferredRender.mLightShineLength);
                            effect.Parameters["LightInnerIntensity"].SetValue(DeferredRender.mLightShineLengthInner);
                            effect.Parameters["LightPositionValues"].SetValue(DeferredRender.mLightPosition);
                            effect.Parameters["LightColorValues"].SetValue(DeferredRender.mLightColor);

                            effect.Parameters["NumVertexLights"].SetValue(DeferredRender.mNumVertexLights);
                            effect.Parameters["VertexLightIntensityValues"].SetValue(DeferredRender.mVertexLightShineLength);
                            effect.Parameters["VertexLightInnerIntensity"].SetValue(DeferredRender.mVertexLightShineLengthInner);
                            effect.Parameters["VertexLightPositionValues"].SetValue(DeferredRender.mVertexLightPosition);
                            effect.Parameters["VertexLightColorValues"].SetValue(DeferredRender.mVertexLightColor);

                            effect.Parameters["World"].SetValue(mWorldRender);
                            effect.Parameters["View"].SetValue(mView);
                            effect.Parameters["Projection"].SetValue(mProjection);
                            effect.Parameters["LightPosition"].SetValue(lightPos);
                            effect.Parameters["Alpha"].SetValue(mAlphaRender);
                            effect.Parameters["ModelColor"].SetValue(mColorRender);
                            // An alpha above 1 raises the fade. For example, mFade 0.5 with alpha
                            // 2 gives a fade of 1.0. Otherwise the face mesh of the ear models is
                            // kept at full fade so that the face stays visible. These models are
                            // not reversed, so the loop index i matches meshId here.
                            if (mAlphaRender > 1.0f) effect.Parameters["Fade"].SetValue(mFade * mAlphaRender);
                            else
                            {
                                if (modelDef.mModelEnum == ModelName.CharacterAnimEarWiggle ||//hacky workaround to special case face mesh
                                modelDef.mModelEnum == ModelName.CharacterAnimIdleEarRotation)
                                {
                                    if (i == 1)
                                    {
                                        effect.Parameters["Fade"].SetValue(1.0f);
                                    }
                                    else
                                    {
                                        effect.Parameters["Fade"].SetValue(mFade);
                                    }
                                }
                                else
                                {
                                    effect.Parameters["Fade"].SetValue(mFade);
                                }
                            }

                            // mShakeValues must hold at least five entries, read in this order:
                            // length, width, height, height clamp, add. The same mapping appears
                            // in every pass below.
                            effect.Parameters["ShakeValueLength"].SetValue(mShakeValues[0]);
                            effect.Parameters["ShakePosition"].SetValue(mShakePosition);
                            effect.Parameters["ShakeValueWidth"].SetValue(mShakeValues[1]);
                            effect.Parameters["ShakeValueHeight"].SetValue(mShakeValues[2]);
                            effect.Parameters["ShakeValueHeightClamp"].SetValue(mShakeValues[3]);
                            effect.Parameters["ShakeValueAdd"].SetValue(mShakeValues[4]);
                        }
                        //This crashes exceedingly rarely, so protect it
                        try
                        {
                            // Any exception is swallowed, so a failing mesh is only skipped for
                            // this frame. meshId still advances afterwards, which keeps the
                            // face-mesh index in line for the meshes that follow.
                            mesh.Draw();
                        }
                        catch (Exception)
                        {
                        }
                        meshId++;
                    }
                }
                else if (passType == RenderPass.RENDERPASS_SHADOWMAP)
                {
                    // In the shadow-map pass the parts' own effects are bypassed. The shared
                    // shadow-map effect gets the world matrix, skinning is switched on with anim's
                    // bones, and each part's buffers are bound and drawn by hand for every pass of
                    // the current technique.
                    mRender.GetShadowMapEffect().Parameters["g_mWorld"].SetValue(mWorldRender);
                    mRender.ShadowMapSkinnedEnable(anim);
                    foreach (ModelMesh mesh in m.Meshes)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            Effect effect = meshPart.Effect;
                            foreach (EffectPass pass in mRender.GetShadowMapEffect().CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                // Draw the polygons.
                                mGraphics.Indices = meshPart.IndexBuffer;
                                mGraphics.SetVertexBuffer(meshPart.VertexBuffer);

                                // The part's VertexOffset is used as the base vertex and its
                                // StartIndex as the first index, so one shared buffer can hold
                                // several parts.
                                mGraphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.VertexOffset, 0,
                                    meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                            }
                        }
                    }
                    // This must pair with ShadowMapSkinnedEnable above. Otherwise later static
                    // shadow-map draws would still be skinned.
                    mRender.ShadowMapSkinnedDisable();
                }
            }
            else
            {
                Model m = modelDef.mModel;


                // The definition's uniform scale is applied in model space, before the world
                // transform. For example, mScale 2 doubles the model's size around its own origin
                // before the model is placed. At a scale of exactly 1, no scale matrix is built.
                Matrix scaleMatrix = mWorldRender;
                if (modelDef.mScale != 1.0f)
                {
                    scaleMatrix = Matrix.CreateScale(modelDef.mScale) * scaleMatrix;
                }

                // Culling is set before the early returns below, so it also stays in effect for
                // whatever is drawn next.
                if (modelDef.mCullingEnabled)
                {
                    mGame.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                }
                else
                {
                    mGame.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                }
                // Definitions with blended vertex data return here. Only the rasterizer state set
                // above takes effect for them.
                if (modelDef.mBlendedVertexList != null)
                {
                    return;
                }                

                if (m == null) return;
                int meshID = 0;
                foreach (ModelMesh mesh in m.Meshes)
                {
                    int meshPartId = 0;
                    if (passType == RenderPass.RENDERPASS_NORMAL)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            Effect effect = meshPart.Effect;
                            // The technique is chosen per part. Normal-mapped types under a water
                            // light use the water techniques, with the space or sky reflection map
                            // and the water animation value as BlendShapeValue. The reflection
                            // type sets the space reflection map only for parts without vertex
                            // colour. Every other draw type uses plain texture mapping.
                            if (modelDef.mModelDrawType == ModelDrawType.NormalMap || modelDef.mModelDrawType == ModelDrawType.NormalMapReflection)
                            {
                                if (modelDef.mLightDef.mLightType == LightType.WaterSpace || modelDef.mLightDef.mLightType == LightType.WaterSky)
                                {
                                    // For example, a part with a 60-byte stride under a WaterSky
                                    // light gets NormalMappingWaterVertexColor with the sky
                                    // reflection map.
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingWaterVertexColor"];
                                    }
                                    else
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingWater"];
                                    }
                                    if (modelDef.mLightDef.mLightType == LightType.WaterSpace)
                                    {
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSpaceReflection);
                                    }
                                    else
                                    {
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSkyReflection);
                                    }
                                    effect.Parameters["BlendShapeValue"].SetValue(mWaterAnimValue);
                                }
                                else if (modelDef.mModelDrawType == ModelDrawType.NormalMapReflection)
                                {
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingVertexColor"];
                                    }
                                    else
                                    {
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSpaceReflection);
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingReflection"];
                                    }
                                }
                                else
                                {
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingVertexColor"];
                                    }
                                    else
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                                    }
                                }
                            }
                            else
                            {
                                effect.CurrentTechnique = effect.Techniques["TextureMapping"];
                            }

                            // These parameters match the skinned path, except that World below
                            // uses scaleMatrix, so the definition's scale applies only to static
                            // models.
                            effect.Parameters["LightColor"].SetValue(modelDef.mLightDef.mDirectionalColor * mFEShadowColor);
                            effect.Parameters["AmbientLightColor"].SetValue(modelDef.mLightDef.mAmbientColor);                            
                            effect.Parameters["Shininess"].SetValue(modelDef.mLightDef.mSpecularShininess);
                            effect.Parameters["SpecularPower"].SetValue(modelDef.mLightDef.mSpecularPower);
                            
                            effect.Parameters["NumLights"].SetValue(DeferredRender.mNumLights);
                            effect.Parameters["LightIntensityValues"].SetValue(DeferredRender.mLightShineLength);
                            effect.Parameters["LightInnerIntensity"].SetValue(DeferredRender.mLightShineLengthInner);
                            effect.Parameters["LightPositionValues"].SetValue(DeferredRender.mLightPosition);
                            effect.Parameters["LightColorValues"].SetValue(DeferredRender.mLightColor);

                            effect.Parameters["NumVertexLights"].SetValue(DeferredRender.mNumVertexLights);
                            effect.Parameters["VertexLightIntensityValues"].SetValue(DeferredRender.mVertexLightShineLength);
                            effect.Parameters["VertexLightInnerIntensity"].SetValue(DeferredRender.mVertexLightShineLengthInner);
                            effect.Parameters["VertexLightPositionValues"].SetValue(DeferredRender.mVertexLightPosition);
                            effect.Parameters["VertexLightColorValues"].SetValue(DeferredRender.mVertexLightColor);

                            effect.Parameters["World"].SetValue(scaleMatrix);
                            effect.Parameters["View"].SetValue(mView);
                            effect.Parameters["Projection"].SetValue(mProjection);
                            effect.Parameters["LightPosition"].SetValue(lightPos);
                            effect.Parameters["Alpha"].SetValue(mAlphaRender);
                            effect.Parameters["ModelColor"].SetValue(mColorRender);
                            // The same fade rule applies as for skinned models, but there is no
                            // face-mesh exception here.
                            if (mAlphaRender > 1.0f) effect.Parameters["Fade"].SetValue(mFade * mAlphaRender);
                            else
                            {
                                effect.Parameters["Fade"].SetValue(mFade);
                            }
                            effect.Parameters["ShakeValueLength"].SetValue(mShakeValues[0]);
                            effect.Parameters["ShakePosition"].SetValue(mShakePosition);
                            effect.Parameters["ShakeValueWidth"].SetValue(mShakeValues[1]);
                            effect.Parameters["ShakeValueHeight"].SetValue(mShakeValues[2]);
                            effect.Parameters["ShakeValueHeightClamp"].SetValue(mShakeValues[3]);
                            effect.Parameters["ShakeValueAdd"].SetValue(mShakeValues[4]);

                            meshPartId++;
                        }
                        // mesh.Draw renders every part with its own effect as configured above.
                        // Unlike the skinned path, it is not wrapped in a try block.
                        mesh.Draw();
                        meshID++;                       
                    }
                    else if (passType == RenderPass.RENDERPASS_SHADOW)
                    {
                        // The shadow pass selects the same kinds of techniques under their Shadow
                        // names. It also binds the cloud shadow texture and its state, the shadow
                        // light's view-projection and the shadow map.
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            Effect effect = meshPart.Effect;
                            if (modelDef.mModelDrawType == ModelDrawType.NormalMap || modelDef.mModelDrawType == ModelDrawType.NormalMapReflection)
                            {
                                
                                if (modelDef.mLightDef.mLightType == LightType.WaterSpace || modelDef.mLightDef.mLightType == LightType.WaterSky)
                                {
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadowWaterVertexColor"];
                                    }
                                    else
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadowWater"];
                                    }
                                    if (modelDef.mLightDef.mLightType == LightType.WaterSpace)
                                    {
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSpaceReflection);
                                    }
                                    else
                                    {
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSkyReflection);
                                    }
                                    effect.Parameters["BlendShapeValue"].SetValue(mWaterAnimValue);
                                }
                                else if (modelDef.mModelDrawType == ModelDrawType.NormalMapReflection)
                                {
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadowVertColor"];
                                    }
                                    else
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadowReflection"];
                                        effect.Parameters["ReflectionMap"].SetValue(mGame.mSpaceReflection);
                                    }
                                }
                                else
                                {
                                    if (meshPart.VertexBuffer.VertexDeclaration.VertexStride == 60)//is 60 for vertex color supported models, 64 for those without
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadowVertColor"];
                                    }
                                    else
                                    {
                                        effect.CurrentTechnique = effect.Techniques["NormalMappingShadow"];
                                    }
                                }
                            }
                            else
                            {
                                // Texture2 is always the cloud shadow texture in this pass,
                                // whatever the technique.
                                effect.CurrentTechnique = effect.Techniques["TextureMappingShadow"];
                            }
                            effect.Parameters["Texture2"].SetValue(mGame.mCloudShadow);
                            effect.Parameters["CloudShadowState"].SetValue(mCloudShadowState);

                            effect.Parameters["LightColor"].SetValue(modelDef.mLightDef.mDirectionalColor * mFEShadowColor);
                            effect.Parameters["AmbientLightColor"].SetValue(modelDef.mLightDef.mAmbientColor);                            
                            effect.Parameters["Shininess"].SetValue(modelDef.mLightDef.mSpecularShininess);
                            effect.Parameters["SpecularPower"].SetValue(modelDef.mLightDef.mSpecularPower);
                            effect.Parameters["NumLights"].SetValue(DeferredRender.mNumLights);
                            effect.Parameters["LightIntensityValues"].SetValue(DeferredRender.mLightShineLength);
                            effect.Parameters["LightInnerIntensity"].SetValue(DeferredRender.mLightShineLengthInner);
                            effect.Parameters["LightPositionValues"].SetValue(DeferredRender.mLightPosition);
                            effect.Parameters["LightColorValues"].SetValue(DeferredRender.mLightColor);

                            effect.Parameters["NumVertexLights"].SetValue(DeferredRender.mNumVertexLights);
                            effect.Parameters["VertexLightIntensityValues"].SetValue(DeferredRender.mVertexLightShineLength);
                            effect.Parameters["VertexLightInnerIntensity"].SetValue(DeferredRender.mVertexLightShineLengthInner);
                            effect.Parameters["VertexLightPositionValues"].SetValue(DeferredRender.mVertexLightPosition);
                            effect.Parameters["VertexLightColorValues"].SetValue(DeferredRender.mVertexLightColor);

                            effect.Parameters["World"].SetValue(scaleMatrix);
                            effect.Parameters["View"].SetValue(mView);
                            effect.Parameters["Projection"].SetValue(mProjection);
                            effect.Parameters["LightPosition"].SetValue(lightPos);
                            effect.Parameters["Alpha"].SetValue(mAlphaRender);
                            effect.Parameters["ModelColor"].SetValue(mColorRender);
                            if (mAlphaRender > 1.0f) effect.Parameters["Fade"].SetValue(mFade * mAlphaRender);
                            else
                            {
                                effect.Parameters["Fade"].SetValue(mFade);
                            }
                            // The shadow light is looked up through mRender.GetPlayerIndex(),
                            // while LightPosition was taken from mShadowPlayerIdx, so the two
                            // indexes can refer to different lights. LightWVP holds only view
                            // times projection; the world matrix is not part of it.
                            Matrix lightView = LightManager.GetLight(mRender.GetPlayerIndex()).GetViewMatrix();
                            Matrix lightProj = LightManager.GetLight(mRender.GetPlayerIndex()).GetProjectionMatrix();
                            effect.Parameters["LightWVP"].SetValue(lightView * lightProj);
                            effect.Parameters["ShadowMap"].SetValue(mRender.GetShadowMap());

                            effect.Parameters["ShakeValueLength"].SetValue(mShakeValues[0]);
                            effect.Parameters["ShakePosition"].SetValue(mShakePosition);
                            effect.Parameters["ShakeValueWidth"].SetValue(mShakeValues[1]);
                            effect.Parameters["ShakeValueHeight"].SetValue(mShakeValues[2]);
                            effect.Parameters["ShakeValueHeightClamp"].SetValue(mShakeValues[3]);
                            effect.Parameters["ShakeValueAdd"].SetValue(mShakeValues[4]);
                            
                            meshPartId++;
                        }
                        mesh.Draw();
                        meshID++;
                    }
                    else if (passType == RenderPass.RENDERPASS_SHADOWMAP)
                    {
                        // The world matrix, including the definition's scale, is set once per mesh
                        // on the shared shadow-map effect. Skinning is not enabled on this path.
                        mRender.GetShadowMapEffect().Parameters["g_mWorld"].SetValue(scaleMatrix);
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            Effect effect = meshPart.Effect;
                            foreach (EffectPass pass in mRender.GetShadowMapEffect().CurrentTechnique.Passes)
                            {
                                pass.Apply();
                                // Draw the polygons.
                                mGraphics.Indices = meshPart.IndexBuffer;
                                mGraphics.SetVertexBuffer(meshPart.VertexBuffer);

                                mGraphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.VertexOffset, 0,
                                    meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the recording-side world, not mWorldRender, which is the matrix in use during
        /// playback.
        /// </summary>
        public Matrix GetWorld()
        {
            return mWorld;
        }

        /// <summary>
        /// Sets the render-side world, alpha and colour that the next DrawProceduralModel uses.
        /// </summary>
        public void SetRenderState(Matrix world, float alpha, Vector3 color)
        {
            // These values stay set for any later draw until the next SetRenderState or
            // DrawModelRenderInfo call.
            mWorldRender = world;
            mAlphaRender = alpha;
            mColorRender = color;
        }

        /// <summary>
        /// Plays back one recorded model draw. Sky entries fade with the view's sky alpha.
        /// </summary>
        public void DrawModelRenderInfo(ModelRenderInfo info, RenderPass passType, int viewPlayer)
        {
            mWorldRender = info.mWorld;
            // Non-sky entries keep their recorded alpha. For example, a sky entry with alpha 1
            // seen from a view whose mSkyAlpha is 0.25 is drawn at alpha 0.25.
            mAlphaRender = info.mAlpha * (info.mSky ? mSkyAlpha[viewPlayer] : 1.0f);
            mColorRender = info.mColor;
            // Procedural definitions return in DrawModelDataDef before the culling setup, so
            // back-face culling is switched off for them here.
            if (info.mModelDef.mModelDrawType == ModelDrawType.Procedural)
            {
                mGame.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            }
            // The recorded glow flag is passed as forceGlow, so it can turn on the glow mask even
            // when the definition itself does not glow.
            DrawModelDataDef(info.mModelDef, info.mBlendValue, passType, info.mRenderFur, info.mCharacter, info.mGlow, info.mAnim);
        }

        /// <summary>
        /// Records one model draw with the current world, alpha and colour. None and Custom have no
        /// definition and record nothing.
        /// </summary>
        ModelRenderInfo RecordModel(ModelName model, float blendValue, bool glow, int levelNo, bool castShadow, AnimationPlayer anim)
        {
            // The cross-reference table is indexed by the enum's integer value. Callers must
            // handle the null result, as every caller in this file does.
            ModelDefinitions def = mModelNameCrossRef[(int)model];
            if (def == null)
                return null;
            return RecordModel(def, blendValue, glow, levelNo, castShadow, anim);
        }

        /// <summary>
        /// Matrix and Vector3 are value types, so the entry keeps the world and colour as they are
        /// at this call, and later changes to mWorld do not affect it. The entry is queued before
        /// it is returned, so callers can still set further fields on the same object.
        /// </summary>
        ModelRenderInfo RecordModel(ModelDefinitions def, float blendValue, bool glow, int levelNo, bool castShadow, AnimationPlayer anim)
        {
            ModelRenderInfo info = new ModelRenderInfo();
            info.mModelDef = def;
            info.mWorld = mWorld;
            info.mAlpha = mAlpha;
            info.mColor = mColor;
            info.mBlendValue = blendValue;
            info.mGlow = glow;
            info.mLevelNo = levelNo;
            info.mCastShadow = castShadow;
            info.mAnim = anim;
            // The draw state is captured now, at recording time, rather than read again at
            // playback.
            info.mDrawState = DeferredRender.mDrawState;
            DeferredRender.AddModelObject(info);
            return info;
        }

        public void DrawPieceObject(ModelName model, Vector3 pos, float blendValue, bool glow, int levelNo, bool castShadow, float height, bool flagA = false, bool flagB = false, AnimationPlayer anim = null)
        {
            // Position and height are filled in only when a definition exists, because RecordModel
            // returns null for unknown models.
            ModelRenderInfo info = RecordModel(model, blendValue, glow, levelNo, castShadow, anim);
            if (info != null)
            {
                info.mPos = pos;
                info.mHeight = height;
            }
        }

        public void DrawLevelObject(ModelName model, float blendValue, AnimationPlayer anim = null)
        {
            // Level objects record no level number (-1), no glow, and always cast shadows.
            RecordModel(model, blendValue, false, -1, true, anim);
        }

        public void DrawCharacter(ModelName model, bool glow, bool renderFur, AnimationPlayer anim, float blendValue)
        {
            // The character and fur flags are set on the queued entry after it has been recorded.
            ModelRenderInfo info = RecordModel(model, blendValue, glow, -1, true, anim);
            if (info != null)
            {
                info.mCharacter = true;
                info.mRenderFur = renderFur;
            }
        }

        public void DrawCharacter(ModelName model, bool glow, bool renderFur, float blendValue)
        {
            // Passes no animation player.
            DrawCharacter(model, glow, renderFur, null, blendValue);
        }

        /// <summary>
        /// The sky object is centred on the camera and drawn behind everything else.
        /// </summary>
        public void DrawSkyObject(ModelName model, float blendValue)
        {
            // The world is moved by the camera position only while RecordModel copies it. It is
            // restored afterwards, so later draws are unaffected. Sky objects cast no shadow and
            // are flagged as background.
            Matrix world = mWorld;
            mWorld = mWorld * Matrix.CreateTranslation(mCamPosition);
            ModelRenderInfo info = RecordModel(model, blendValue, false, -1, false, null);
            if (info != null)
            {
                info.mBackground = true;
            }
            mWorld = world;
        }

        /// <summary>
        /// Records the level's terrain and sky models with the current world, then its procedural
        /// art, which is already in board space.
        /// </summary>
        public void DrawLevel(GraphicsDeviceManager graphics, int playerIndex, int levelNo, GameBoard board, bool editor)
        {
            // The moon number selects the level model list. The skybox list is recorded only for
            // moon 0.
            int moon = board.mMoonNo;
            // The world is saved here and restored at the end, so that any change made while
            // generating the level's art does not leak into later draws.
            Matrix world = mWorld;

            RecordModels(mLevelData[moon], board.mLevelNo, false);
            if (moon == 0)
                RecordModels(mSkyboxData[0], board.mLevelNo, true);

            DrawLevelGenerate(board, moon, board.mProceduralArt, board.mBallRadius);

            mWorld = world;
        }

        /// <summary>
        /// Records the model definitions of a level or sky list; sky models cast no shadow.
        /// </summary>
        void RecordModels(System.Collections.Generic.List<Object> data, int levelNo, bool sky)
        {
            // A null list records nothing, and entries that are not ModelDefinitions are skipped.
            // mSky is set on the returned entry after it has already been queued, which works
            // because the queue holds the same object.
            if (data == null)
                return;
            foreach (Object obj in data)
            {
                ModelDefinitions def = obj as ModelDefinitions;
                if (def != null)
                    RecordModel(def, 0.0f, false, levelNo, !sky, null).mSky = sky;
            }
        }

        /// <summary>
        /// Draws one generated mesh with its own effect, or with the shadow-map effect in the
        /// shadow-map pass. Objects outside the view are skipped.
        /// </summary>
        public void DrawProceduralModel(CustomGenerateObject obj, RenderPass passType, bool glow, bool renderFur)
        {
            if (obj == null)
                return;

            // The visibility test is skipped in the shadow-map pass, which draws from the light's
            // point of view. Otherwise the object's bounding sphere is moved by mWorldRender and
            // tested against the camera frustum.
            if (passType != RenderPass.RENDERPASS_SHADOWMAP)
            {
                BoundingSphere sphere = new BoundingSphere(obj.mCenter, obj.mRadius).Transform(mWorldRender);
                if (!new BoundingFrustum(mView * mProjection).Intersects(sphere))
                    return;
            }

            Effect effect;
            if (passType == RenderPass.RENDERPASS_SHADOWMAP)
            {
                effect = mRender.GetShadowMapEffect();
                effect.Parameters["g_mWorld"].SetValue(mWorldRender);
            }
            else
            {
                effect = obj.mEffect;
                // The technique name is assembled from parts. For example, an object with a second
                // texture in the shadow pass uses ProceduralDualShadow, and one without it in the
                // normal pass uses Procedural.
                string technique = (obj.mTexture2 != null) ? "ProceduralDual" : "Procedural";
                if (passType == RenderPass.RENDERPASS_SHADOW)
                    technique += "Shadow";
                effect.CurrentTechnique = effect.Techniques[technique];

                effect.Parameters["Texture"].SetValue(obj.mTexture);
                // Objects without their own second texture bind the cloud shadow texture instead,
                // so Texture2 is never left unset.
                effect.Parameters["Texture2"].SetValue(obj.mTexture2 != null ? obj.mTexture2 : mGame.mCloudShadow);

                effect.Parameters["LightColor"].SetValue(obj.mLightDefinition.mDirectionalColor * mFEShadowColor);
                effect.Parameters["AmbientLightColor"].SetValue(obj.mLightDefinition.mAmbientColor);
                effect.Parameters["Shininess"].SetValue(obj.mLightDefinition.mSpecularShininess);
                effect.Parameters["SpecularPower"].SetValue(obj.mLightDefinition.mSpecularPower);

                effect.Parameters["NumLights"].SetValue(DeferredRender.mNumLights);
                effect.Parameters["LightIntensityValues"].SetValue(DeferredRender.mLightShineLength);
                effect.Parameters["LightInnerIntensity"].SetValue(DeferredRender.mLightShineLengthInner);
                effect.Parameters["LightPositionValues"].SetValue(DeferredRender.mLightPosition);
                effect.Parameters["LightColorValues"].SetValue(DeferredRender.mLightColor);

                effect.Parameters["NumVertexLights"].SetValue(DeferredRender.mNumVertexLights);
                effect.Parameters["VertexLightIntensityValues"].SetValue(DeferredRender.mVertexLightShineLength);
                effect.Parameters["VertexLightInnerIntensity"].SetValue(DeferredRender.mVertexLightShineLengthInner);
                effect.Parameters["VertexLightPositionValues"].SetValue(DeferredRender.mVertexLightPosition);
                effect.Parameters["VertexLightColorValues"].SetValue(DeferredRender.mVertexLightColor);

                effect.Parameters["World"].SetValue(mWorldRender);
                effect.Parameters["View"].SetValue(mView);
                effect.Parameters["Projection"].SetValue(mProjection);
                effect.Parameters["Alpha"].SetValue(mAlphaRender);
                effect.Parameters["ModelColor"].SetValue(mColorRender);
                // Fade is always mFade here; the alpha-above-1 boost used for models does not
                // apply.
                effect.Parameters["Fade"].SetValue(mFade);

                effect.Parameters["ShakeValueLength"].SetValue(mShakeValues[0]);
                effect.Parameters["ShakePosition"].SetValue(mShakePosition);
                effect.Parameters["ShakeValueWidth"].SetValue(mShakeValues[1]);
                effect.Parameters["ShakeValueHeight"].SetValue(mShakeValues[2]);
                effect.Parameters["ShakeValueHeightClamp"].SetValue(mShakeValues[3]);
                effect.Parameters["ShakeValueAdd"].SetValue(mShakeValues[4]);

                // The light position, light view-projection, shadow map and cloud state are set
                // only in the shadow pass. The normal pass keeps whatever values the effect
                // already holds.
                if (passType == RenderPass.RENDERPASS_SHADOW)
                {
                    Light light = LightManager.GetLight(mRender.GetPlayerIndex());
                    effect.Parameters["LightPosition"].SetValue(light.Position);
                    effect.Parameters["LightWVP"].SetValue(light.GetViewMatrix() * light.GetProjectionMatrix());
                    effect.Parameters["ShadowMap"].SetValue(mRender.GetShadowMap());
                    effect.Parameters["CloudShadowState"].SetValue(mCloudShadowState);
                }
            }

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                mGraphics.SetVertexBuffer(obj.mVertBuffer);
                mGraphics.Indices = obj.mIndexBuffer;
                // Each triangle uses three indices. For example, an mIndexDataSize of 300 draws
                // 100 triangles, starting at index 0 with no base-vertex offset.
                mGraphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, obj.mVertBuffer.VertexCount, 0, obj.mIndexDataSize / 3);
            }
        }

        /// <summary>
        /// A model that is not loaded yet counts as visible, so the draw goes on to request it.
        /// </summary>
        bool IsVisible(ModelDefinitions modelDef, Matrix worldViewProjection)
        {
            if (modelDef.mModel == null)
                return true;

            // The definition's scale is folded into the frustum matrix, so the meshes' model-space
            // bounding spheres can be tested without transforming them. One intersecting mesh is
            // enough; a model with no meshes counts as not visible.
            BoundingFrustum frustum = new BoundingFrustum(Matrix.CreateScale(modelDef.mScale) * worldViewProjection);
            foreach (ModelMesh mesh in modelDef.mModel.Meshes)
            {
                if (frustum.Intersects(mesh.BoundingSphere))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each call gives a new player for the model's skeleton.
        /// </summary>
        public AnimationPlayer SetupAnimation(ModelName model)
        {
            // Unlike the gameplay path in DrawModelDataDef, this loads the model immediately if
            // needed. The model's Tag must hold SkinningData for the cast to succeed.
            ModelDefinitions def = mModelNameCrossRef[(int)model];
            if (def.mModel == null)
            {
                LoadModel(def);
            }
            return new AnimationPlayer((SkinningData)def.mModel.Tag);
        }

        public void StartAnimation(AnimationPlayer anim, string clipName, bool loop)
        {
            // clipName must name a clip in the player's skinning data.
            anim.StartClip(anim.SkinningData.AnimationClips[clipName], loop);
        }

        public void UpdateAnimation(float time, AnimationPlayer anim)
        {
            // time is taken as seconds and passed on as a TimeSpan together with an identity root
            // transform.
            anim.Update(TimeSpan.FromSeconds(time), true, Matrix.Identity);
        }
    }
}
