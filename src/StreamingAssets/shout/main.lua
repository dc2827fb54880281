-- Shout: the plainest motion script.
-- Each lyric line shows as one text mesh in the middle of the screen,
-- fading in when the line starts and out when it ends.

local font = nil
local meshes = {}

-- The sequencer runs once a font is loaded.
Font("a-otf-gothic-mb101-pro-b", lyric_data.AllText, function(f)
  font = f
end)

function line_start(line)
  if font == nil or line.Data == "" then return end
  local mesh = TextMesh(line, font, 100, TextMeshOrigin.TopLeft, 0)
  mesh:align(HorizontalAlign.Center, VerticalAlign.Middle)
  mesh.alpha = 0
  mesh:tween_alpha(1, 0.3)
  meshes[line.Index] = mesh
end

function line_end(line)
  local mesh = meshes[line.Index]
  if mesh == nil then return end
  meshes[line.Index] = nil
  mesh:tween_alpha(0, 0.3):setOnComplete(function() mesh:destroy() end)
end
